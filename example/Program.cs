using System;
using Utilities;

namespace com.quadaro.commons.Example
{
    /// <summary>
    /// Uses the library as an application would: a setting, a password rating, a log entry.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string password = args.Length > 0 ? args[0] : string.Empty;

            Console.WriteLine("Application: " + ApplicationSettings.getApplicationSetting("applicationName"));
            Console.WriteLine("Machine id: " + EncryptionHelper.getCurrentMachineUUID());

            PasswordStrength strength = PasswordHelper.getPasswordStrengthLevel(password);
            Console.WriteLine("Password strength: " + strength);
            Logger.Log("The password was rated " + strength);
        }
    }
}
