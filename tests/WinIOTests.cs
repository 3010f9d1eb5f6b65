/*
 * Checks the WinIO port program end to end: two tests launch the built program as a child process
 * that keeps its ports in a file named by WINIO_PORTS, then inspect its printed output and the
 * file's bytes. The failure test also supplies a library folder without any WinIo dll to reach the
 * missing-library message. The last test drives the WinIO class inside the test process in the
 * order init, write, read, close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleApplication1.Tests
{
    public class WinIOTests
    {
        // Starts the built program (copied beside the tests) as its own process with WINIO_PORTS
        // set, and LD_LIBRARY_PATH too when one is given; returns what it printed.
        static string RunProgram(string ports, string libraryPath = null)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ConsoleApplication1.dll"))
            {
                RedirectStandardOutput = true
            };
            start.Environment["WINIO_PORTS"] = ports;
            if (libraryPath != null)
                start.Environment["LD_LIBRARY_PATH"] = libraryPath;
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, since waiting first could hang if
                // the child fills the redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ProgramWritesBothPorts()
        {
            string ports = Path.GetTempFileName();
            // Filling all 256 bytes with 0xFF lets the assertion tell bytes the program wrote from
            // untouched ones.
            File.WriteAllBytes(ports, Enumerable.Repeat((byte) 0xFF, 0x100).ToArray());

            Assert.Contains("Completed!", RunProgram(ports));
            byte[] bytes = File.ReadAllBytes(ports);
            // Offsets 0x83 and 0x86 must still match the fill, while 0x84 and 0x85 must hold 0x0F
            // and 0x00.
            Assert.Equal(new byte[] { 0xFF, 0x0F, 0x00, 0xFF }, bytes.Skip(0x83).Take(4).ToArray());
        }

        [Fact]
        public void ProgramStopsOnEachCheckedMistake()
        {
            // A folder can't be opened as the port file, so InitializeWinIo fails.
            string failed = RunProgram(Path.GetTempPath());
            Assert.Contains("Error returned from InitializeWinIo", failed);
            Assert.DoesNotContain("Completed!", failed);

            // A library path that holds the kernel32 replacement but no WinIo dll.
            string stubs = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH").Split(':')
                .First(d => File.Exists(Path.Combine(d, "WinIo64.dll")));
            // The stub folder is found in the test run's own LD_LIBRARY_PATH, and First throws if
            // no entry holds WinIo64.dll.
            string noWinIo = Directory.CreateTempSubdirectory().FullName;
            File.CreateSymbolicLink(Path.Combine(noWinIo, "libkernel32.dll.so"), Path.Combine(stubs, "libkernel32.so"));
            string missing = RunProgram(Path.GetTempFileName(), noWinIo);
            Assert.Contains("Can't find WinIo dll.", missing);
            Assert.DoesNotContain("Completed!", missing);
        }

        [Fact]
        public void WinIOReadsBackWrittenBytes()
        {
            var io = new WinIO();
            Assert.True(io.InitWinIO());
            io.SetPortByte(0x70, 0x5A);
            io.SetPortByte(0x71, 0xA5);
            Assert.Equal(0x5A, io.GetPortByte(0x70));
            Assert.Equal(0xA5, io.GetPortByte(0x71));
            io.CloseWinIO();
        }
    }
}
