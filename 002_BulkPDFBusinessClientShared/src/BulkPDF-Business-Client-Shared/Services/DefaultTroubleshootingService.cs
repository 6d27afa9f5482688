/*
 * Scans the configured data source for values that the mapped fields cannot accept and lists them
 * for troubleshooting. Normal and special fields are checked together for each row while
 * DataSourceOperationGuard keeps the data source open. A missing field list, data source or table
 * name gives an empty list without opening anything.
 */
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.DataSources;
using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultTroubleshootingService : ITroubleshootingService
{
    public IReadOnlyList<TroubleshootingErrorRow> GetErrorRows(Configuration20211011 configuration)
    {
        var errors = new List<TroubleshootingErrorRow>();

        if (configuration?.NormalFields is null
            || configuration.SpecialFields is null
            || configuration.DataSource is null
            || string.IsNullOrWhiteSpace(configuration.SelectedTableName))
        {
            return errors;
        }

        return DataSourceOperationGuard.ExecuteWithOpenedDataSource(configuration, () =>
        {
            var fields = configuration.NormalFields.ToList<Field>();

            fields.AddRange(configuration.SpecialFields);

            var numberOfRowsInDataSource = configuration.DataSource.GetNumberOfUseableRows(configuration.SelectedTableName);

            // Row indexes start at 1 and stop before the row count, and each RowID is one higher:
            // with 4 usable rows, indexes 1, 2 and 3 are checked and reported as rows 2, 3 and 4.
            for (var dataSourceRowIndex = 1; dataSourceRowIndex < numberOfRowsInDataSource; dataSourceRowIndex++)
            {
                foreach (var field in fields)
                {
                    try
                    {
                        if (field.IsTheNewValueUseableCheck(configuration, dataSourceRowIndex))
                        {
                            continue;
                        }

                        errors.Add(new TroubleshootingErrorRow
                        {
                            RowID = dataSourceRowIndex + 1,
                            Field = GetFieldDescriptor(field),
                            FieldType = field.FieldType,
                            Value = field.FieldSetableOptions.ValueSource.GetValue(configuration, dataSourceRowIndex),
                            Message = ClientText.Get("NewValueIsNotUseableForThisFieldType")
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure while checking or reading one field is logged and skipped, so
                        // the scan goes on with the remaining fields and rows.
                        Logging.Error(ex);
                    }
                }
            }

            return errors;
        });
    }

    private static string GetFieldDescriptor(Field field)
    {
        // Normal fields are labelled by name and special fields by description; any other Field
        // subtype gets an empty label.
        return field switch
        {
            NormalField normalField => normalField.Name,
            SpecialField specialField => specialField.Description,
            _ => string.Empty
        };
    }
}
