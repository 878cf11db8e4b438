/*
 * Adds all seven talent debug commands to Jotunn's shared CommandManager.
 */
using Jotunn.Managers;

namespace Integration
{
    public static class DebugCommands
    {
        /// <summary>
        /// Each call creates new command instances and adds them. Calling it more than once would
        /// try to add every command name again, so it belongs in one-time setup.
        /// </summary>
        public static void Register()
        {
            CommandManager.Instance.AddConsoleCommand(new TalentPointsCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentUnlockCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentDumpCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentListCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentUnlockAllCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentResetAllCommand());
            CommandManager.Instance.AddConsoleCommand(new TalentSetRankCommand());
        }
    }
}
