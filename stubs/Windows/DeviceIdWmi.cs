// Stand-in for the DeviceId.Windows and DeviceId.Windows.Wmi packages (not available here):
// the Windows builder of DeviceId 6 with its processor and motherboard components, read from WMI through System.Management.
using System.Management;

namespace DeviceId.Windows.Wmi;

public class WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
{
    public WindowsDeviceIdBuilder AddComponent(string name, IDeviceIdComponent component)
    {
        baseBuilder.AddComponent(name, component);
        return this;
    }
}

public class WmiDeviceIdComponent(string className, string propertyName) : IDeviceIdComponent
{
    public string GetValue()
    {
        using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}");
        using var results = searcher.Get();
        var values = results.Cast<ManagementBaseObject>()
            .Select(result => result[propertyName]?.ToString())
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Order();
        return string.Join(",", values);
    }
}

public static class WindowsDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilderConfiguration)
    {
        if (OperatingSystem.IsWindows())
            windowsBuilderConfiguration(new WindowsDeviceIdBuilder(builder));
        return builder;
    }

    public static WindowsDeviceIdBuilder AddProcessorId(this WindowsDeviceIdBuilder builder)
        => builder.AddComponent("ProcessorId", new WmiDeviceIdComponent("Win32_Processor", "ProcessorId"));

    public static WindowsDeviceIdBuilder AddMotherboardSerialNumber(this WindowsDeviceIdBuilder builder)
        => builder.AddComponent("MotherboardSerialNumber", new WmiDeviceIdComponent("Win32_BaseBoard", "SerialNumber"));
}
