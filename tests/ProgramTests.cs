/*
 * Runs the built brirotec.dll through the dotnet host on temporary input files, then checks what
 * it prints and which files it leaves in the working folder. Packed and Text hold the same
 * two-string table in binary and text form. Export and import are each checked byte for byte
 * against the other constant. The refusal cases check the printed message and that no output file
 * appears.
 */
using System;
using System.Diagnostics;
using System.Text;
using Xunit;

namespace brirotec.Tests
{
    public class ProgramTests
    {
        // Bytes are written as Latin-1 strings: each char is one byte.
        const string Packed = "\xAE\xF3\x85\x3E\x02\0\0\0" + "\x11\0\0\0\x18\0\0\0" + "\x01\xEF\xCD\xAB\x1B\0\0\0" + "Hi\0" + "a\r\nb\0";
        /// <summary>
        /// Expected result of exporting Packed and the input for importing it back; it begins with
        /// the UTF-8 byte order mark.
        /// </summary>
        const string Text = "\xEF\xBB\xBF" + "00000002\r\n" + "00000011 Hi\r\n" + "ABCDEF01 a\u00F0\u00F1b\r\n";

        // Runs the built program as a user does, on an input file kept in a folder of its own,
        // from a fresh working folder; returns that folder and what the program printed.
        static (string dir, string output) Run(string name, string content)
        {
            // A fresh GUID-named folder per run keeps one test from seeing another test's output
            // files.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string input = System.IO.Path.Combine(dir, "in", name);
            // The input sits under "in", so any file the program writes in its working folder
            // lands beside that folder and can be told apart.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(input));
            System.IO.File.WriteAllBytes(input, Encoding.Latin1.GetBytes(content));
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            info.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "brirotec.dll"));
            info.ArgumentList.Add(input);
            using Process p = Process.Start(info);
            // Output is read to the end before waiting, so a full pipe cannot stall the child.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Refusals also end with exit code 0, which the refusal tests rely on.
            Assert.Equal(0, p.ExitCode);
            return (dir, output);
        }

        static string Written(string dir, string name)
        {
            // Latin-1 maps each byte to one char, so the result compares directly with the
            // constants.
            return Encoding.Latin1.GetString(System.IO.File.ReadAllBytes(System.IO.Path.Combine(dir, name)));
        }

        [Fact]
        public void ExportWritesTextFile()
        {
            var (dir, output) = Run("table.strings", Packed);
            Assert.Equal("2 strings exported." + Environment.NewLine, output);
            Assert.Equal(Text, Written(dir, "table.txt"));
        }

        [Fact]
        public void ImportWritesPackedFile()
        {
            var (dir, output) = Run("table.txt", Text);
            Assert.Equal("2 strings imported." + Environment.NewLine, output);
            Assert.Equal(Packed, Written(dir, "table.strings"));
        }

        [Fact]
        public void UnknownFileIsRefused()
        {
            var (dir, output) = Run("notes.txt", "plain text");
            Assert.Equal("Unknown file format." + Environment.NewLine, output);
            // The only entry is the "in" folder, so the program wrote nothing.
            Assert.Single(System.IO.Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void ExportRefusesStandInBytes()
        {
            foreach (string b in new[] { "F0", "F1" })
            {
                // A small packed file whose string holds the tested byte between x and y.
                var (dir, output) = Run("odd.strings", "\xAE\xF3\x85\x3E\x01\0\0\0" + "\x07\0\0\0\x10\0\0\0" + "x" + (char)Convert.ToByte(b, 16) + "y\0");
                Assert.Equal("Error! This file contains 0x" + b + " byte. Can't be converted." + Environment.NewLine, output);
                Assert.Single(System.IO.Directory.GetFileSystemEntries(dir));
            }
        }
    }
}
