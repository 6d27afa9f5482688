/*
 * Runs work against a configuration's data source while holding a lock on that source object. The
 * source is opened before the work and closed afterwards, even when the work throws. The void
 * overload wraps its action in a function that returns zero. CloseDataSource takes the same lock,
 * so a close cannot interleave with a guarded operation still running on another thread.
 */
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Client_Shared.Services;

internal static class DataSourceOperationGuard
{
    public static T ExecuteWithOpenedDataSource<T>(Configuration20211011? configuration, Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(action);

        // A configuration without a data source fails here, before any lock is taken.
        var dataSource = configuration.DataSource ?? throw new InvalidOperationException("No data source is configured.");

        lock (dataSource)
        {
            try
            {
                dataSource.Open();
                return action();
            }
            finally
            {
                // Runs whether Open, the action or neither threw, so the source is never left open
                // by this method.
                dataSource.Close();
            }
        }
    }

    public static void ExecuteWithOpenedDataSource(Configuration20211011? configuration, Action action)
        => ExecuteWithOpenedDataSource(configuration, () =>
        {
            action();
            return 0;
        });

    public static void CloseDataSource(BulkPDF_Business_Core.DataSource.IDataSource? dataSource)
    {
        if (dataSource == null)
            return;

        lock (dataSource)
        {
            dataSource.Close();
        }
    }
}
