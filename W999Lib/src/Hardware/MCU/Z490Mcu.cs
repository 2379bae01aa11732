/*
 * The board's MCU, reached through Ring0 I/O ports (0x3A0 command and status, 0x3A1 data): 0x01
 * identifies it (0x90 0x01), 0x10 begins an update, 0x11 takes one 32-byte block, 0x12 verifies the
 * 16-bit sum of all bytes sent, 0x13 ends the update.
 */
using System;
using System.IO;
using MyNetLibrary.WinRing0;
using W999Lib.Models;

namespace W999Lib.Hardware.MCU
{
    public enum StatusCode
    {
        SUCCESS,
        NOT_INITIALIZED,
        FILE_ERROR,
        WRITE_ERROR,
        VERIFY_ERROR,
    }

    public class Z490Mcu
    {
        const ushort CommandPort = 0x3A0, DataPort = 0x3A1;
        const int BlockSize = 32;

        static readonly Lazy<Z490Mcu> _lazyInstance = new Lazy<Z490Mcu>(() => new Z490Mcu());

        /// <summary>Use once ELeetXCtrl is initialized.</summary>
        public static Z490Mcu Instance => _lazyInstance.Value;

        Z490Mcu()
        {
            IsInitialized = ELeetXCtrl.Instance.IsInitialized && Ring0.WriteIoPort(CommandPort, 0x01)
                && Ring0.ReadIoPort(DataPort) == 0x90 && Ring0.ReadIoPort(DataPort) == 0x01;
        }

        /// <summary>The board's MCU answered.</summary>
        public bool IsInitialized { get; }

        /// <summary>The number of blocks sent so far.</summary>
        public event EventHandler<int> FirmwareUpdating;

        public StatusCode UpdateFirmware(string path)
        {
            if (!IsInitialized)
                return StatusCode.NOT_INITIALIZED;
            byte[] firmware;
            try { firmware = File.ReadAllBytes(path); }
            catch (IOException) { return StatusCode.FILE_ERROR; }

            Ring0.WriteIoPort(CommandPort, 0x10);
            ushort sum = 0;
            int blocks = firmware.Length / BlockSize;
            for (int block = 0; block < blocks; block++)
            {
                Ring0.WriteIoPort(CommandPort, 0x11);
                for (int i = 0; i < BlockSize; i++)
                {
                    byte value = firmware[block * BlockSize + i];
                    sum += value;
                    Ring0.WriteIoPort(DataPort, value);
                }
                if (Ring0.ReadIoPort(CommandPort) != 0)
                    return StatusCode.WRITE_ERROR;
                FirmwareUpdating?.Invoke(this, block + 1);
            }

            Ring0.WriteIoPort(CommandPort, 0x12);
            Ring0.WriteIoPort(DataPort, (byte)sum);
            Ring0.WriteIoPort(DataPort, (byte)(sum >> 8));
            bool verified = Ring0.ReadIoPort(CommandPort) == 0;
            Ring0.WriteIoPort(CommandPort, 0x13);
            return verified ? StatusCode.SUCCESS : StatusCode.VERIFY_ERROR;
        }
    }
}
