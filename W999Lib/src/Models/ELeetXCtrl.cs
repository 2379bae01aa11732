/*
 * Starts the hardware layer: opens Ring0, checks for a supported Intel CPU (family 6, Comet Lake or
 * Rocket Lake desktop) on the Z490 board (LPC bridge 0:31.0 device 0x0685), builds the CPU, board and
 * memory objects, and publishes Initialized with the board's ProductInfo, or with null when Ring0 is
 * closed or nothing supported is found.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxdaBex.Core.Events;
using MyNetLibrary.WinRing0;
using Prism.Events;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Mainboard;
using W999Lib.Hardware.Memory;

namespace W999Lib.Models
{
    public class ELeetXCtrl
    {
        static readonly uint[] SupportedModels = { 0xA5, 0xA6, 0xA7 };
        const uint Z490Lpc = 0x06858086;

        static readonly Lazy<ELeetXCtrl> _lazyInstance = new Lazy<ELeetXCtrl>(() => new ELeetXCtrl());
        readonly object _lock = new object();
        ProductInfo _productInfo;

        public static ELeetXCtrl Instance => _lazyInstance.Value;

        public bool IsInitialized { get; private set; }
        public ISupportCPU CPU { get; private set; }
        public IMainboard Mainboard { get; private set; }
        public IMemory Memory { get; private set; }

        /// <summary>
        /// Detection runs on a worker thread; Initialized is published on the caller's thread.
        /// </summary>
        public async Task InitializeAsync(IEventAggregator eventAggregator)
        {
            ProductInfo productInfo = await Task.Run(() => initialize());
            eventAggregator?.GetEvent<Initialized>()?.Publish(productInfo);
        }

        ProductInfo initialize()
        {
            lock (_lock)
            {
                if (IsInitialized)
                    return _productInfo;
                if (!Ring0.Open())
                    return null;

                CPUID cpuid = CPUID.Read();
                if (cpuid == null || cpuid.Vendor != "GenuineIntel" || cpuid.Family != 6 || !SupportedModels.Contains(cpuid.Model))
                    return null;
                if (!Ring0.ReadPciConfig(Ring0.GetPciAddress(0, 31, 0), 0, out uint lpc) || lpc != Z490Lpc)
                    return null;

                CPU = new IntelCPU(cpuid);
                Mainboard = new Z490Mainboard();
                Memory = new IntelMemory(CPU.BusClock);
                _productInfo = new ProductInfo
                {
                    Name = "ELEET X1",
                    ViewName = "W999Main",
                    HardwareId = string.Format("VEN_{0:X4}&DEV_{1:X4}", lpc & 0xFFFF, lpc >> 16),
                    ProductType = ProductType.Mainboard,
                };
                IsInitialized = true;
                return _productInfo;
            }
        }
    }
}
