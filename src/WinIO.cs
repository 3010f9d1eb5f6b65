using System;
using System.Runtime.InteropServices;

namespace ConsoleApplication1 {

    public class WinIO {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate bool GetPortValType(UInt16 PortAddr, UInt32* pPortVal, UInt16 Size);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool InitializeWinIoType();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool SetPortValType(UInt16 PortAddr, UInt32 PortVal, UInt16 Size);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool ShutdownWinIoType();

        private IntPtr hMod;

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string DllName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, String ProcName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr hModule);

        //*****************************************************************************
        ///<summary>
        /// Load the WinIo dll and initialize it. 
        /// Must run this function before any other WinIo function. 
        /// And make sure you are running with administrative privilege.
        ///</summary>
        ///<returns> True on success, false otherwise.</returns>
        //*****************************************************************************
        public bool InitWinIO()
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, and a process can only
            // load a dll of its own bitness.
            if (IntPtr.Size == 4)
                hMod = LoadLibrary("WinIo32.dll");
            //  32bit winio dll
            else if (IntPtr.Size == 8)
                hMod = LoadLibrary("WinIo64.dll");
            //  64bit winio dll
            if (hMod == IntPtr.Zero)
            {
                // Dll is not in the same directory.
                Console.WriteLine("Can't find WinIo dll.\nMake sure the WinIo library files are located in the same directory as your executable file.");
                return false;
            }
            var procAddress = GetProcAddress(hMod, "InitializeWinIo");
            // If InitializeWinIo is not exported, nothing is called and the method still returns
            // true.
            if (procAddress != IntPtr.Zero)
            {
                var init = (InitializeWinIoType) Marshal.GetDelegateForFunctionPointer(procAddress, typeof(InitializeWinIoType));
                bool bResult = init();
                if (!bResult)
                {
                    Console.WriteLine("Error returned from InitializeWinIo.\nMake sure you are running with administrative privileges and that the WinIo library files are located in the same directory as your executable file.");
                    // The library is freed here, yet hMod keeps the old handle, so a later
                    // CloseWinIO would look up exports through a freed module.
                    FreeLibrary(hMod);
                    return false;
                }
            }
            return true;
        }

        //*****************************************************************************
        ///<summary>
        /// Must call this function before exiting.
        ///</summary>
        //*****************************************************************************
        public void CloseWinIO()
        {
            // Shutdown and unloading both happen only when the export is found; otherwise the
            // library stays loaded.
            var procAddress = GetProcAddress(hMod, "ShutdownWinIo");
            if (procAddress != IntPtr.Zero)
            {
                var shutdown = (ShutdownWinIoType) Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ShutdownWinIoType));
                shutdown();
                FreeLibrary(hMod);
            }
        }

        //*****************************************************************************
        ///<summary>
        /// Read one byte from specified port.
        ///</summary>
        ///<param name="PortAddr">The port number to be read.</param>
        ///<returns>Byte value.</returns>
        //*****************************************************************************
        public unsafe byte GetPortByte(UInt16 PortAddr)
        {
            uint raw_result = 0;
            // The Size argument is a byte count, so 1 asks for a single byte.
            const ushort size_of_uint8 = 1;
            var procAddress = GetProcAddress(hMod, "GetPortVal");
            if (procAddress != IntPtr.Zero)
            {
                var get_port_val = (GetPortValType) Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetPortValType));
                unsafe
                {
                    // A failed read returns 0, which cannot be told apart from a port that
                    // actually reads 0.
                    if (get_port_val(PortAddr, &raw_result, size_of_uint8) == false)
                    {
                        Console.WriteLine("Error returned from GetPortVal");
                        return 0;
                    }
                }
            }
            // Only the low byte of the 32-bit result is kept; for example, 0x1234 becomes 0x34.
            return unchecked((byte) raw_result);
        }


        //*****************************************************************************
        ///<summary>
        /// Write one byte to specified port.
        ///</summary>
        ///<param name="PortAddr">The port number to be written.</param>
        ///<param name="PortVal">The byte value must be sent.</param>
        ///<returns> True on success, false otherwise.</returns>
        //*****************************************************************************
        public bool SetPortByte(UInt16 PortAddr, byte PortVal)
        {
            const ushort size_of_uint8 = 1;
            // The export is looked up again on every write; if it is missing, the write is skipped
            // without any message and false is returned.
            var procAddress = GetProcAddress(hMod, "SetPortVal");
            if (procAddress != IntPtr.Zero)
            {
                var set_port_val = (SetPortValType) Marshal.GetDelegateForFunctionPointer(procAddress, typeof(SetPortValType));
                // The byte is widened to UInt32 to match the native signature, and Size 1 keeps
                // the write to a single byte.
                if (set_port_val(PortAddr, PortVal, size_of_uint8) == false)
                {
                    Console.WriteLine("Error returned from SetPortVal");
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
