/*
 * Loads motor DB files from temp paths through the JSON and text loaders and checks the
 * DOWNLOAD_RESULT each returns and the WRITE commands it builds. It also checks that a text file
 * exported and loaded again gives the same command list.
 */
using System.IO;
using NetworkModule;
using Xunit;

namespace Tests.Network
{
    /// <summary>
    /// Motor DB files as the download jobs load them: JSON and SERVO2 text, and their error results.
    /// </summary>
    public class MotorDBFileTests
    {
        /// <summary>
        /// Each call makes a new temp file, and the tests never delete it.
        /// </summary>
        static string Write(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Wraps the operations in an Info block with Product_Type Other and the given JSON_Ver.
        /// </summary>
        static string Json(string ver, string ops)
        {
            return "{\"Info\":{\"Product_Type\":\"Other\",\"JSON_Ver\":\"" + ver + "\"},\"Operations\":[" + ops + "]}";
        }

        [Fact]
        public void JsonFileLoadsItsWriteCommands()
        {
            var file = new MotorDBFile_json();
            // Data 4294967295 loads as -1, and the X operation with index and data 0 adds no
            // command.
            string path = Write(Json("1.0.0", "{\"Operation\":\"MDA\",\"Index\":3,\"Data\":4294967295},{\"Operation\":\"MDA\",\"Index\":5,\"Data\":10},{\"Operation\":\"X\",\"Index\":0,\"Data\":0}"));

            Assert.Equal(DOWNLOAD_RESULT.SUCCESS, file.LoadFile(path));
            Assert.True(file.Loaded);
            // Product_Type Other gives file type UNKNOWN.
            Assert.Equal(MOTORDBFILETYPE.UNKNOWN, file.FileType);
            Assert.Equal(new[] { new MOTORDB_DATA(MOTORDB_CMD.WRITE, 3, -1), new MOTORDB_DATA(MOTORDB_CMD.WRITE, 5, 10) }, file.CmdList);
        }

        [Fact]
        public void JsonFileErrorsGiveTheirResult()
        {
            // A missing file, non-JSON text and JSON_Ver 2.0.0 give FILEOPEN. A file with no Info,
            // or with Info but no Operations, gives WRONGFILE.
            Assert.Equal(DOWNLOAD_RESULT.FILEOPEN, new MotorDBFile_json().LoadFile(Path.Combine(Path.GetTempPath(), "no-such-motordb.json")));
            Assert.Equal(DOWNLOAD_RESULT.FILEOPEN, new MotorDBFile_json().LoadFile(Write("MAD1\nMDA2")));
            Assert.Equal(DOWNLOAD_RESULT.FILEOPEN, new MotorDBFile_json().LoadFile(Write(Json("2.0.0", "{\"Operation\":\"MDA\",\"Index\":1,\"Data\":1}"))));
            Assert.Equal(DOWNLOAD_RESULT.WRONGFILE, new MotorDBFile_json().LoadFile(Write("{\"Operations\":[]}")));
            Assert.Equal(DOWNLOAD_RESULT.WRONGFILE, new MotorDBFile_json().LoadFile(Write("{\"Info\":{\"Product_Type\":\"SERVO\",\"JSON_Ver\":\"1.0.0\"}}")));
            var file = new MotorDBFile_json();
            // Here the X operation carries index and data 1, which makes the whole load WRONGFILE
            // and leaves Loaded false.
            Assert.Equal(DOWNLOAD_RESULT.WRONGFILE, file.LoadFile(Write(Json("1.0.0", "{\"Operation\":\"MDA\",\"Index\":1,\"Data\":1},{\"Operation\":\"X\",\"Index\":1,\"Data\":1}"))));
            Assert.False(file.Loaded);
        }

        [Fact]
        public void Servo2TextFileLoadsAndExportsBack()
        {
            var file = new MotorDBFile_SERVO2();
            // MAD sets the index and MDA the value, in either case. The header and the blank line
            // are skipped, and MAD8 after [END] is not read.
            Assert.Equal(DOWNLOAD_RESULT.SUCCESS, file.LoadFile(Write("Main DB File Ver 1.00\nMAD3\nMDA-5\n\nmad7\nmda9\n[END]\nMAD8\n")));
            Assert.Equal(new[] { new MOTORDB_DATA(MOTORDB_CMD.WRITE, 3, -5), new MOTORDB_DATA(MOTORDB_CMD.WRITE, 7, 9) }, file.CmdList);

            string export = Path.GetTempFileName();
            Assert.True(file.ExportToFile(export));
            var again = new MotorDBFile_SERVO2();
            Assert.Equal(DOWNLOAD_RESULT.SUCCESS, again.LoadFile(export));
            Assert.Equal(file.CmdList, again.CmdList);
        }

        [Fact]
        public void Servo2TextFileErrorsGiveTheirResult()
        {
            Assert.Equal(DOWNLOAD_RESULT.FILEOPEN, new MotorDBFile_SERVO2().LoadFile(Path.Combine(Path.GetTempPath(), "no-such-motordb.txt")));
            // Blank text and a header with no commands give WRONGFILE. An unknown line or index
            // 70000 gives FILEVERIFY, and exporting before any load returns false.
            Assert.Equal(DOWNLOAD_RESULT.WRONGFILE, new MotorDBFile_SERVO2().LoadFile(Write("  \n\n")));
            Assert.Equal(DOWNLOAD_RESULT.WRONGFILE, new MotorDBFile_SERVO2().LoadFile(Write("Main DB File Ver 1.00\n")));
            Assert.Equal(DOWNLOAD_RESULT.FILEVERIFY, new MotorDBFile_SERVO2().LoadFile(Write("MAD1\nhello\nMDA2\n")));
            Assert.Equal(DOWNLOAD_RESULT.FILEVERIFY, new MotorDBFile_SERVO2().LoadFile(Write("MAD70000\nMDA2\n")));
            Assert.False(new MotorDBFile_SERVO2().ExportToFile(Path.GetTempFileName()));
        }
    }
}
