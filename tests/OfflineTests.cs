/*
 * Tests the helper library's encryption, JSON, number parsing, file-backed string, machine
 * identity and process-launching features. Each test builds its own inputs and checks round trips
 * or observable side effects. The tests that touch disk use a fresh temp path and delete it at the
 * end. The command test runs pwd, sh and touch, so it needs a Unix-like shell.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using AT.Helpers;
using AT.Helpers.Serialization;
using Xunit;

namespace AT.Helpers.Tests
{
    public class OfflineTests
    {
        /// <summary>
        /// A base and derived pair, so tests can check that reading as Shape rebuilds the Circle
        /// subtype.
        /// </summary>
        public class Shape
        {
            public string Name;
        }

        public class Circle : Shape
        {
            public double Radius;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CryptographyRoundTripsBytesAndStrings(bool compress)
        {
            // The bytes include 0 and 255 to cover both ends of the byte range.
            var bytes = new byte[] { 0, 1, 2, 250, 255, 7 };
            var encrypted = Cryptography.Encrypt(bytes, "key", compress);
            Assert.NotEqual(bytes, encrypted);
            // The same compress flag must be passed to both Encrypt and Decrypt.
            Assert.Equal(bytes, Cryptography.Decrypt(encrypted, "key", compress));

            // The 200 repeated characters give the compressed path highly repetitive input.
            var text = new string('x', 200) + " the quick brown fox";
            Assert.Equal(text, Cryptography.DecryptToString(Cryptography.Encrypt(text, "key", compress), "key", compress));
        }

        [Fact]
        public void CryptographyRoundTripsAnObjectAndNeedsTheKey()
        {
            var circle = new Circle { Name = "c", Radius = 2.5 };
            var bytes = Cryptography.ToEncryptedCompressedBytes(circle, "key");
            var back = Cryptography.FromEncryptedCompressedBytes<Shape>(bytes, "key");
            // Radius exists only on Circle, so it survives only if the stored form records the
            // runtime type.
            Assert.Equal(2.5, Assert.IsType<Circle>(back).Radius);

            var plain = "a secret message";
            string other;
            // With a wrong key, decryption may throw or return other text; both count as a pass,
            // and null stands for the throw.
            try
            {
                other = Cryptography.DecryptToString(Cryptography.Encrypt(plain, "key"), "another key");
            }
            catch (CryptographicException)
            {
                other = null;
            }
            Assert.NotEqual(plain, other);
        }

        [Fact]
        public void JsonFollowsThePurpose()
        {
            var circle = new Circle { Name = "c", Radius = 1 };
            var reinstantiation = Json.ToJson(circle, Json.JsonSerializationPurpose.Reinstantiation);
            var readable = Json.ToJson(circle, Json.JsonSerializationPurpose.UserReadability);
            // Reinstantiation output is single-line and carries $type entries; readable output is
            // indented and has none.
            Assert.Contains("$type", reinstantiation);
            Assert.DoesNotContain("\n", reinstantiation);
            Assert.DoesNotContain("$type", readable);
            Assert.Contains("\n", readable);

            // The $type entry is what lets FromJson<Shape> return a Circle here.
            Assert.Equal(1, Assert.IsType<Circle>(Json.FromJson<Shape>(reinstantiation)).Radius);

            var clone = Json.Clone(circle);
            // The clone is a separate object whose field values match the original.
            Assert.NotSame(circle, clone);
            Assert.Equal(circle.Name, clone.Name);
            Assert.Equal(circle.Radius, clone.Radius);
        }

        [Fact]
        public void NumberParsingFallsBackToTheDefault()
        {
            Assert.Equal(42, NumberParsing.TryParseInt("42", -1));
            // Because "4x2" is not entirely numeric, the default -1 comes back rather than a
            // partial 4.
            Assert.Equal(-1, NumberParsing.TryParseInt("4x2", -1));
            Assert.Equal(3.0, NumberParsing.TryParseDouble("3", -1));
            Assert.Equal(-1, NumberParsing.TryParseDouble("junk", -1));
        }

        [Fact]
        public void StoredStringKeepsItsValueInTheFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A missing file reads as an empty string.
            Assert.Equal(string.Empty, new StoredString(file).GetValue());
            // Separate instances over the same path show that the value lives in the file, not in
            // the object.
            new StoredString(file).SetValue("kept");
            Assert.Equal("kept", new StoredString(file).GetValue());
            File.Delete(file);
        }

        [Fact]
        public void MachineInfoIdentifiesAndComparesMachines()
        {
            Assert.Equal(Environment.MachineName, MachineInfo.CurrentMachine().MachineName);
            // Repeated calls must return the same string.
            Assert.Equal(MachineInfo.GetMachineInfoOrFailString(), MachineInfo.GetMachineInfoOrFailString());

            // a and b differ only in MachineName yet compare equal, so equality ignores the name;
            // c differs in BiosSerialNumber.
            var a = new MachineInfo { CPUId = "c", HardDriveSerialNumber = "h", BiosSerialNumber = "b", MachineName = "one" };
            var b = new MachineInfo { CPUId = "c", HardDriveSerialNumber = "h", BiosSerialNumber = "b", MachineName = "two" };
            var c = new MachineInfo { CPUId = "c", HardDriveSerialNumber = "h", BiosSerialNumber = "other" };
            Assert.True(a == b);
            Assert.True(a.Equals((object)b));
            Assert.True(a != c);
            Assert.False(a.Equals(c));
            // The == and != operators must accept null operands without throwing.
            MachineInfo none = null;
            Assert.True(none == null);
            Assert.False(none != null);
            Assert.True(a != null);
        }

        [Fact]
        public void CommandLaunchesProgramsAndCommandLines()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Assert.Equal(folder, Command.LaunchAndGetOutput("pwd", null, folder).Trim());

            // The check right after depends on true making Launch wait for sh to exit, because sh
            // sleeps 0.2 s first.
            Command.Launch("sh", "-c \"sleep 0.2; touch launched\"", true, folder);
            Assert.True(File.Exists(Path.Combine(folder, "launched")));

            Assert.Equal("hello from cmd", Command.ExecuteCommandAndGetOutput("echo hello from cmd", folder).Trim());

            var file = Path.Combine(folder, "command");
            Command.LaunchCommand("touch command", folder);
            // LaunchCommand does not block, so this polls up to 100 times at 50 ms, about 5 s in
            // all.
            for (var i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
            Assert.True(File.Exists(file));
            Directory.Delete(folder, true);
        }
    }
}
