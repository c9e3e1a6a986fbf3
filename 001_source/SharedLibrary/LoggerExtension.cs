/*
 * Adds a logger extension that writes a message at a given log type.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace SharedLibrary
{
    public static class LoggerExtension
    {
        public static void Output(this ILogger logger, EnumLogType logType, string message)
        {
            // The message goes in as an argument, so braces inside it are not treated as format
            // placeholders.
            logger.Log(logType, "{0}", message);
        }
    }
}
