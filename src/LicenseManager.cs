/*
 * Decides whether the program is activated by reading a one-line key file beside the executable.
 * It checks the file against a fixed key per plan, this computer's Windows machine GUID and an
 * expiry date. Init sets the public properties, and CreateLicenseFile writes a file and then calls
 * Init, so the properties reflect the file as of the latest call.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace MibeTor
{
    public static class LicenseManager
    {
        private static readonly string LicenseFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "activation.key");
        public static bool IsActivated { get; private set; } = false;
        public static string Plan { get; private set; }
        public static DateTime ExpiryDate { get; private set; }

        public static void Init()
        {
            try
            {
                if (!File.Exists(LicenseFilePath))
                {
                    IsActivated = false;
                    return;
                }

                // The file must split into exactly four '|'-separated fields: key, machine ID,
                // plan and expiry.
                string[] lines = File.ReadAllText(LicenseFilePath).Trim().Split('|');
                if (lines.Length != 4)
                {
                    IsActivated = false;
                    return;
                }

                string savedKey = lines[0];
                string machineID = lines[1];
                // Plan and ExpiryDate are set before the remaining checks, so they keep the file's
                // values even if activation fails afterwards.
                Plan = lines[2];
                ExpiryDate = DateTime.Parse(lines[3]);

                var validKeys = new System.Collections.Generic.Dictionary<string, string>
{
    { "Monthly", "MONTHLY_KEY_PLACEHOLDER" },
    { "Yearly", "YEARLY_KEY_PLACEHOLDER" },
    { "SixYears", "SIXYEARS_KEY_PLACEHOLDER" },
    { "Lifetime", "LIFETIME_KEY_PLACEHOLDER" }
};

                // Spaces are removed before the lookup, so "Six Years" finds SixYears; the lookup
                // itself is case-sensitive.
                if (!validKeys.TryGetValue(Plan.Replace(" ", ""), out string expectedKey) || savedKey != expectedKey)
                {
                    IsActivated = false;
                    return;
                }

                string currentMachineID = GetMachineID();
                // The expiry is stored as a date only and parses to midnight at its start, so
                // activation lapses from the first moment of that date.
                if (machineID != currentMachineID || DateTime.Now > ExpiryDate)
                {
                    IsActivated = false;
                    return;
                }

                IsActivated = true;
            }
            catch
            {
                // An unreadable file or an unparsable date leaves activation off instead of
                // throwing.
                IsActivated = false;
            }
        }



        public static string GetMachineID()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Cryptography"))
                {
                    // A missing key or value gives UNKNOWN.
                    return key?.GetValue("MachineGuid")?.ToString() ?? "UNKNOWN";
                }
            }
            catch
            {
                return "UNKNOWN";
            }
        }

        public static void CreateLicenseFile(string key, string plan, DateTime expiryDate)
        {
            // The date is written as yyyy-MM-dd for Init's DateTime.Parse. The key is not checked
            // here; Init checks it.
            string content = $"{key}|{GetMachineID()}|{plan}|{expiryDate:yyyy-MM-dd}";
            File.WriteAllText(LicenseFilePath, content);
            // Re-reads the file just written so that IsActivated, Plan and ExpiryDate reflect it.
            Init();
        }
    }
}
