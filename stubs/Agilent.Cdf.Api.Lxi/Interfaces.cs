// Stand-in for the interfaces and the password choice of the older LXI web library, which can't be had here:
// an instrument application implements them for its web pages.
using System;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The default password of the instrument's web pages.
    /// </summary>
    public enum DefaultWebpagePassword
    {
        Agilent = 0,
        Keysight = 1,
        Custom = 2,
        None = 3
    }

    /// <summary>
    /// What an instrument application tells its web pages about the instrument.
    /// </summary>
    public interface IWebpageInformation
    {
        string ModelName { get; }

        int ScpiTcpipSocketPort { get; }

        int ScpiTelnetPort { get; }

        int GpibAddress { get; }

        bool IsLxiCompliant { get; }

        string LxiClass { get; }

        bool IsInstrument { get; }

        string InstrumentType { get; }

        DefaultWebpagePassword DefaultWebpagePassword { get; }

        string FirmwareRevision { get; }

        bool SupportsAutoMdix { get; }

        bool SupportsScpi { get; }

        bool SupportsGpib { get; }

        bool SupportsUsb { get; }

        int UsbConnectStringModelCode { get; }

        string LxiExtensions { get; }

        Uri DriverUrl { get; }

        string Extension { get; }
    }

    /// <summary>
    /// The LXI identity of the instrument.
    /// </summary>
    public interface ILxiConfiguration
    {
        string LSN { get; }

        string LMN { get; }

        string LxiManufacturerName { get; }

        string LxiDefaultPassword { get; }
    }

    /// <summary>
    /// The instrument's static IP settings.
    /// </summary>
    public interface IStaticIPSettings
    {
        string IPAddress { get; }

        string SubnetMask { get; }

        string Gateway { get; }

        string DnsServer1 { get; }

        string DnsServer2 { get; }
    }
}
