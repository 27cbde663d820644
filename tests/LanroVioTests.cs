/*
 * Tests the LanroVio classes on this Linux machine. The machine identity is read from /sys and
 * /etc, one vault stores values its caller encrypts with a key, and the other keeps values in a
 * password-protected SQLite file. Before use, vault tests delete and rebuild the database file
 * from PelraniaProperty.sql at the path the vaults themselves open, so no test depends on values
 * an earlier test left behind.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LanroVio;
using Microsoft.Data.Sqlite;
using Xunit;

namespace PelraNia.Tests
{
    public class LanroVioTests
    {
        const string Key = "K3y0fSixteenChrs";
        const string Password = "vault-password";
        static readonly string Schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PelraniaProperty.sql"));
        // The vaults name their files as the app folder, a backslash and the file name.
        static readonly string AppFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// On Linux the backslash is an ordinary character, so this names a file in the app
        /// folder's parent whose name begins with the app folder's last segment.
        /// </summary>
        static readonly string CryptoFile = AppFolder + "\\PelraniaPropertiesCrypto.db";
        static readonly string CipherFile = AppFolder + "\\PelraniaPropertiesCypher.db";

        static void MakeCryptoVault()
        {
            File.Delete(CryptoFile);
            using var conn = new SQLiteConnection("Data Source=" + CryptoFile);
            conn.Open();
            new SQLiteCommand(Schema, conn).ExecuteNonQuery();
        }

        static VaultSqliteCipher MakeCipherVault()
        {
            var vault = new VaultSqliteCipher();
            File.Delete(CipherFile);
            // Pooling is off so that disposing this connection closes the file, and any handle
            // left afterwards belongs to the vault.
            using var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = CipherFile, Password = Password, Pooling = false }.ToString());
            conn.Open();
            new SqliteCommand(Schema, conn).ExecuteNonQuery();
            return vault;
        }

        [Fact]
        public void MachineIdentityGivesThisMachinesSerialAndFirstAdapterMac()
        {
            string dmi = "/sys/class/dmi/id/product_serial";
            string serial = File.ReadAllText(File.Exists(dmi) ? dmi : "/etc/machine-id").Trim();
            // The expected MAC is that of the first adapter in ordinal name order that is not all
            // zeros, with colons removed and upper-cased. For example, loopback's
            // "00:00:00:00:00:00" is skipped, and "52:54:00:ab:cd:ef" is expected as
            // "525400ABCDEF".
            string firstMac = Directory.GetDirectories("/sys/class/net").OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => File.ReadAllText(Path.Combine(d, "address")).Trim().Replace(":", "").ToUpperInvariant())
                .First(mac => mac.Trim('0') != "");

            var identity = new MachineIdentity();

            Assert.Equal(serial, identity.GetSerialNumberFromWin32_BIOS());
            Assert.Equal(firstMac, identity.GetMACAddress());
        }

        [Fact]
        public void CryptoVaultStoresReplacesAndReadsEncryptedValues()
        {
            MakeCryptoVault();
            var vault = new VaultEncryptCrypto();

            Assert.Equal("Executed", vault.AddOrUpdateProperty("Colour", vault.EncryptString("blue", Key)));
            Assert.Equal("blue", vault.GetPropertyValue("Colour", Key));
            // A second add under the same name replaces the value rather than adding a row, so the
            // read gives "green".
            vault.AddOrUpdateProperty("Colour", vault.EncryptString("green", Key));

            Assert.Equal("green", vault.GetPropertyValue("Colour", Key));
            // A name that is not stored gives the text "Not Found", not null or an exception.
            Assert.Equal("Not Found", vault.GetPropertyValue("Shape", Key));
        }

        [Fact]
        public void CryptoVaultGetPropertiesFileTellsWhetherTheFileIsThere()
        {
            File.Delete(CryptoFile);
            var vault = new VaultEncryptCrypto();
            Assert.Equal("File " + CryptoFile + " Not found.", vault.GetPropertiesFile());

            MakeCryptoVault();
            Assert.Equal(CryptoFile, vault.GetPropertiesFile());
        }

        [Fact]
        public void CipherVaultStoresAndReadsWithItsPasswordAndKeepsNoPlainText()
        {
            VaultSqliteCipher vault = MakeCipherVault();

            Assert.Equal("Executed", vault.AddOrUpdateProperty("Colour", "plain-blue-value", Password));
            Assert.Equal("plain-blue-value", vault.GetPropertyValue("Colour", Password));

            // Latin1 maps each byte to one character, so a text search finds any plain bytes. The
            // absent table name shows the schema is encrypted too, not only the values.
            string bytes = Encoding.Latin1.GetString(File.ReadAllBytes(CipherFile));
            Assert.DoesNotContain("plain-blue-value", bytes);
            Assert.DoesNotContain("PELRANIA_PROPERTY", bytes);
            // A wrong password comes back as the returned text rather than as a thrown exception.
            Assert.Equal("SQLite Error 26: 'file is not a database'.", vault.AddOrUpdateProperty("Colour", "other", "wrong-password"));
        }

        [Fact]
        public void CipherVaultLeavesNoHandleOnItsFile()
        {
            VaultSqliteCipher vault = MakeCipherVault();

            vault.AddOrUpdateProperty("Colour", "blue", Password);
            vault.GetPropertyValue("Colour", Password);
            // Clearing the pools closes any idle pooled connection, so a link still found under
            // /proc/self/fd is a handle the vault holds open.
            SqliteConnection.ClearAllPools();

            Assert.DoesNotContain(CipherFile, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
        }

        [Fact]
        public void BothVaultsReportAnInvalidOwner()
        {
            MakeCryptoVault();
            VaultSqliteCipher cipher = MakeCipherVault();

            Assert.Contains("Invalid Owner", new VaultEncryptCrypto().CheckLicenseStatus(Key));
            Assert.Contains("Invalid Owner", cipher.CheckLicenseStatus(Password, Key));
        }
    }
}
