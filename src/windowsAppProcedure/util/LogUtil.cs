/*
 * Logging hook whose i method takes a message and has an empty body.
 */
namespace windowsAppProcedure.util
{
    class LogUtil
    {
        public static void i(string text)
        {
            
        }
    }
}
