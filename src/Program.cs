using System;

namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            // Every WinIO call below depends on InitWinIO having loaded the library first, since
            // each one looks up its export through the stored module handle.
            WinIO io = new WinIO();

            // Load the WinIo dll and initialize it.
            // Must call this function before any other WinIo function.
            // And make sure you are running with administrative privilege.
            if (!io.InitWinIO())
            {
                return;
            }

            // Two single-byte writes are made in this order, 0x0F to port 0x84 and then 0x00 to
            // port 0x85; Completed! is printed only when both succeed.
            bool written = io.SetPortByte(0x84, 0x0F);
            written = io.SetPortByte(0x85, 0x00) && written;
            if (written)
                Console.WriteLine("Completed!");

            // Cleanup.  Must call this before exiting.
            io.CloseWinIO();

        }
    }
}
