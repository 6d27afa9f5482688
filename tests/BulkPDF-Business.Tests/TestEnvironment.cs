/*
 * Points the platform's application data directory at a fresh temp folder before any test runs,
 * and gives each test its own empty folder through NewFolder. Tests run one at a time because they
 * share the static PlatformHelper.Current.
 */
using System.Runtime.CompilerServices;
using BulkPDF_Business_Core.PlatformSpecific;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BulkPDF_Business.Tests;

internal sealed class TestPlatformHelper(string applicationDataDirectoryPath) : BasicPlatformHelper
{
    public override string ApplicationDataDirectoryPath => applicationDataDirectoryPath;
}

internal static class TestEnvironment
{
    public static string ApplicationDataDirectoryPath { get; } = NewFolder();

    [ModuleInitializer]
    internal static void Initialize() => PlatformHelper.Current = new TestPlatformHelper(ApplicationDataDirectoryPath);

    public static string NewFolder()
        => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BulkPDF.Tests", Guid.NewGuid().ToString("N"))).FullName;
}
