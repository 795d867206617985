/*
 * Converts a binary table of keyed strings to an editable UTF-8 text file and back, choosing the
 * direction from the first three bytes of the file named by the first argument. The binary form
 * holds a four-byte signature, an Int32 count, count pairs of UInt32 key and Int32 offset, then
 * zero-terminated strings at those offsets. The text form holds a byte-order mark, the count as
 * eight hex digits, then one line per entry: eight hex key digits, a space and the string bytes.
 * Export reads the whole table before seeking to each string, while import writes the strings
 * first and fills in the table last.
 */
using System;
using System.Text;

namespace brirotec
{
    class Program
    {
        static void Main(string[] args)
        {
            int b1, b2, b3;

            // rd and f1 share one stream position, so single-byte reads on f1 and typed reads
            // through rd advance the same cursor.
            System.IO.FileStream f1 = new System.IO.FileStream(args[0], System.IO.FileMode.Open);
            System.IO.BinaryReader rd = new System.IO.BinaryReader(f1);
            b1 = f1.ReadByte();
            b2 = f1.ReadByte();
            b3 = f1.ReadByte();
            if (b1 == 0xAE && b2 == 0xF3 && b3 == 0x85)
            {
                // Skips the fourth signature byte, which is not checked; import writes it as 3E,
                // since 0x3E85F3AE is stored little-endian as AE F3 85 3E.
                f1.ReadByte();

                // The output name keeps only the input's base name, so the file is created in the
                // working directory; for example, data/menu.strings gives menu.txt.
                System.IO.FileStream f2 = new System.IO.FileStream(System.IO.Path.GetFileNameWithoutExtension(args[0]) + ".txt", System.IO.FileMode.Create);
                f2.WriteByte(0xEF);
                f2.WriteByte(0xBB);
                f2.WriteByte(0xBF);

                Int32 count = rd.ReadInt32();

                UInt32[] keys = new UInt32[count];
                Int32[] pos = new Int32[count];
                for (int i = 0; i < count; i++)
                {
                    keys[i] = rd.ReadUInt32();
                    pos[i] = rd.ReadInt32();
                }

                // The count is written as eight upper-case hex digits, so 26 becomes 0000001A, and
                // import parses it back with base 16.
                string s = count.ToString("X8");
                for (int i = 0; i < 8; i++) f2.WriteByte((byte)s[i]);
                f2.WriteByte(0x0d);
                f2.WriteByte(0x0a);

                for (int i = 0; i < count; i++)
                {
                    f1.Seek(pos[i], System.IO.SeekOrigin.Begin);

                    s = keys[i].ToString("X8");
                    for (int j = 0; j < 8; j++) f2.WriteByte((byte)s[j]);
                    f2.WriteByte(0x20);

                    // Copies bytes until the zero terminator; ReadByte returns -1 at the end of
                    // the stream, which also fails the test and ends the loop.
                    while ((b1 = f1.ReadByte()) > 0)
                    {
                        // Export turns CR and LF into the bytes F0 and F1 so that each entry stays
                        // on one text line; a string already holding F0 or F1 would be turned into
                        // a line break on import, so the export stops and its text file is removed.
                        if (b1 == 0xF0)
                        {
                          System.Console.WriteLine("Error! This file contains 0xF0 byte. Can't be converted.");
                          f2.Close();
                          System.IO.File.Delete(f2.Name);
                          return;
                        }
                        if (b1 == 0xF1)
                        {
                          System.Console.WriteLine("Error! This file contains 0xF1 byte. Can't be converted.");
                          f2.Close();
                          System.IO.File.Delete(f2.Name);
                          return;
                        }

                        if (b1 == 0x0d)
                        {
                            f2.WriteByte(0xF0);
                        }
                        else if (b1 == 0x0a)
                        {
                            f2.WriteByte(0xF1);
                        }
                        else
                        {
                            f2.WriteByte((byte)b1);
                        }
                    }
                    

                    f2.WriteByte(0x0d);
                    f2.WriteByte(0x0a);
                }
                System.Console.WriteLine(count + " strings exported.");

                rd.Close();
                f1.Close();
                f2.Close();
            }
            else if (b1 == 0xEF && b2 == 0xBB && b3 == 0xBF)
            {
                byte[] b = new byte[8];
                f1.Read(b, 0, 8);
                int count = Convert.ToInt32(Encoding.UTF8.GetString(b, 0, 8), 16);

                UInt32[] keys = new UInt32[count];
                Int32[] pos = new Int32[count];

                f1.ReadByte();
                f1.ReadByte();

                System.IO.FileStream f2 = new System.IO.FileStream(System.IO.Path.GetFileNameWithoutExtension(args[0]) + ".strings", System.IO.FileMode.Create);
                System.IO.BinaryWriter wr = new System.IO.BinaryWriter(f2);
                wr.Write(0x3E85F3AE);
                wr.Write(count);
                // Leaves eight bytes per entry for the key/offset table; three entries reserve
                // offsets 8 to 31, so the first string starts at 32.
                f2.Seek(count * 8, System.IO.SeekOrigin.Current);

                for (int i = 0; i < count; i++)
                {
                    f1.Read(b, 0, 8);
                    // Skips the space that separates the key digits from the string.
                    f1.ReadByte();
                    keys[i] = Convert.ToUInt32(Encoding.UTF8.GetString(b, 0, 8), 16);
                    pos[i] = (Int32)f2.Position;
                    // A CR marks the end of the entry, and the LF that follows it is consumed
                    // after the loop.
                    while ((b1 = f1.ReadByte()) != 0x0d && b1 != -1)
                    {
                        if (b1 == 0xF0)
                        {
                            f2.WriteByte(0x0d);
                        }
                        else if (b1 == 0xF1)
                        {
                            f2.WriteByte(0x0a);
                        }
                        else
                        {
                            f2.WriteByte((byte)b1);
                        }
                    }
                    f1.ReadByte();                    
                    f2.WriteByte(0x00);
                }

                // The table is written only now, once every string offset is known, into the gap
                // reserved after the count.
                f2.Seek(0x8, System.IO.SeekOrigin.Begin);
                for (int i = 0; i < count; i++)
                {
                    wr.Write(keys[i]);
                    wr.Write(pos[i]);
                }

                System.Console.WriteLine(count + " strings imported.");
                f1.Close();
                f2.Close();
            }
            else
                System.Console.WriteLine("Unknown file format.");
        }
    }
}
