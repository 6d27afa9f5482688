/*
 * Backs a dialog that builds a SQL Server connection string from a server, a database, and either
 * integrated security or a user name and password. An initial string is parsed into those inputs,
 * and text that cannot be parsed is kept as it is in ConnectionString. Each input change re-runs
 * validation, so OK and Test are enabled only when the required values are present. Test reports
 * success or failure through the message dialog service. OK stores the built string and raises
 * CloseRequested with true; Cancel raises it with false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BulkPDF_Business_Client_Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.SqlClient;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class SqlServerConnectionBuilderViewModel : ObservableObject
{
    private readonly ISqlConnectionTester connectionTester;
    private readonly IMessageDialogService messageDialogService;
    private readonly ITextResourceService textResourceService;

    /// <summary>
    /// When no text resource service is supplied, this overload falls back to the default one.
    /// </summary>
    public SqlServerConnectionBuilderViewModel(
        ISqlConnectionTester connectionTester,
        IMessageDialogService messageDialogService,
        string? initialConnectionString = null)
        : this(connectionTester, messageDialogService, initialConnectionString, null)
    {
    }

    public SqlServerConnectionBuilderViewModel(
        ISqlConnectionTester connectionTester,
        IMessageDialogService messageDialogService,
        string? initialConnectionString,
        ITextResourceService? textResourceService)
    {
        this.connectionTester = connectionTester ?? throw new ArgumentNullException(nameof(connectionTester));
        this.messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
        this.textResourceService = textResourceService ?? new DefaultTextResourceService();
        // The order of this list matters: index 0 is integrated security and index 1 requires
        // credentials. The initial selection and ApplyConnectionString both pick modes by these
        // positions.
        AuthenticationModes =
        [
            new SqlServerConnectionDialogAuthenticationMode(Resource("SqlServerConnectionDialogWindowsAuthentication"), false),
            new SqlServerConnectionDialogAuthenticationMode(Resource("SqlServerConnectionDialogSqlServerAuthentication"), true)
        ];
        // Writing the backing field directly skips the change hook and its command notifications.
        selectedAuthenticationMode = AuthenticationModes[0];
        // This must run after AuthenticationModes is filled, because it indexes into that list.
        ApplyConnectionString(initialConnectionString);
    }

    /// <summary>
    /// Only true (OK) and false (Cancel) are raised here.
    /// </summary>
    public event Action<bool?>? CloseRequested;

    public IReadOnlyList<SqlServerConnectionDialogAuthenticationMode> AuthenticationModes { get; }

    public string AuthenticationLabel => Resource("SqlServerConnectionDialogAuthentication");

    public string CancelButtonText => Resource("Abort");

    public bool CanBuildConnectionString => HasRequiredConnectionValues();

    public string DatabaseNameLabel => Resource("SqlServerConnectionDialogDatabaseName");

    public bool IsCredentialInputEnabled => SelectedAuthenticationMode?.RequiresCredentials == true;

    public string OkButtonText => Resource("Ok");

    public string PasswordLabel => Resource("Password");

    public string ServerNameLabel => Resource("SqlServerConnectionDialogServerName");

    public string TestButtonText => Resource("Test");

    public string Title => Resource("SqlServerConnectionDialogTitle");

    public string UserNameLabel => Resource("SqlServerConnectionDialogUserName");

    [ObservableProperty]
    private string connectionString = string.Empty;

    [ObservableProperty]
    private string databaseName = string.Empty;

    [ObservableProperty]
    private string password = string.Empty;

    [ObservableProperty]
    private SqlServerConnectionDialogAuthenticationMode selectedAuthenticationMode;

    [ObservableProperty]
    private string serverName = string.Empty;

    [ObservableProperty]
    private string userName = string.Empty;

    /// <summary>
    /// Example: server "db01", database "Sales" and the integrated mode give "Data
    /// Source=db01;Initial Catalog=Sales;Integrated Security=True".
    /// </summary>
    public string BuildConnectionString()
    {
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = ServerName,
            InitialCatalog = DatabaseName
        };

        // If no mode is selected (null), integrated security is used.
        if (SelectedAuthenticationMode?.RequiresCredentials == true)
        {
            builder.UserID = UserName;
            builder.Password = Password;
        }
        else
        {
            builder.IntegratedSecurity = true;
        }

        return builder.ConnectionString;
    }

    [RelayCommand]
    public void Cancel()
    {
        CloseRequested?.Invoke(false);
    }

    [RelayCommand(CanExecute = nameof(CanBuildConnectionString))]
    public void Ok()
    {
        // ConnectionString is set before the close event, so a listener reads the newly built
        // value.
        ConnectionString = BuildConnectionString();
        CloseRequested?.Invoke(true);
    }

    [RelayCommand(CanExecute = nameof(CanBuildConnectionString))]
    public async Task TestAsync()
    {
        var connectionSucceeded = false;
        try
        {
            // Any exception from the builder or the tester counts as a failed connection, so a
            // message is always shown.
            connectionSucceeded = connectionTester.CanConnect(BuildConnectionString());
        }
        catch
        {
            connectionSucceeded = false;
        }

        await messageDialogService.ShowInfoAsync(
            Title,
            connectionSucceeded
                ? Resource("SuccessfullyConnected")
                : Resource("AConnectionCouldNotBeEstablished"));
    }

    private void ApplyConnectionString(string? initialConnectionString)
    {
        // Blank or null input leaves every field empty and keeps the integrated mode selected.
        if (string.IsNullOrWhiteSpace(initialConnectionString))
            return;

        try
        {
            var builder = new SqlConnectionStringBuilder(initialConnectionString);
            ServerName = builder.DataSource;
            DatabaseName = builder.InitialCatalog;
            // SQL credentials are chosen only when integrated security is off and a user id is
            // present. Any other string, including one with only a password, falls back to the
            // integrated mode.
            if (!builder.IntegratedSecurity && !string.IsNullOrWhiteSpace(builder.UserID))
            {
                SelectedAuthenticationMode = AuthenticationModes[1];
                UserName = builder.UserID;
                Password = builder.Password;
            }
            else
            {
                SelectedAuthenticationMode = AuthenticationModes[0];
            }
        }
        catch
        {
            // Unparseable text is kept verbatim, so OK stays disabled until a server and database
            // are entered.
            ConnectionString = initialConnectionString;
        }
    }

    private bool HasRequiredConnectionValues()
    {
        // Example: the integrated mode with a server and a database passes. The credential mode
        // with user "sa" and a blank password fails.
        return !string.IsNullOrWhiteSpace(ServerName)
            && !string.IsNullOrWhiteSpace(DatabaseName)
            && (SelectedAuthenticationMode?.RequiresCredentials != true
                || (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password)));
    }

    /// <summary>
    /// Call this on every input change. The generated commands only re-query CanExecute when
    /// notified.
    /// </summary>
    private void NotifyValidationChanged()
    {
        OnPropertyChanged(nameof(CanBuildConnectionString));
        OkCommand.NotifyCanExecuteChanged();
        TestCommand.NotifyCanExecuteChanged();
    }

    private string Resource(string key)
    {
        return textResourceService.GetString(key, null);
    }

    partial void OnDatabaseNameChanged(string value) => NotifyValidationChanged();

    partial void OnPasswordChanged(string value) => NotifyValidationChanged();

    /// <summary>
    /// Changing the mode also changes whether the credential boxes are enabled and whether
    /// credentials count toward validation.
    /// </summary>
    partial void OnSelectedAuthenticationModeChanged(SqlServerConnectionDialogAuthenticationMode value)
    {
        OnPropertyChanged(nameof(IsCredentialInputEnabled));
        NotifyValidationChanged();
    }

    partial void OnServerNameChanged(string value) => NotifyValidationChanged();

    partial void OnUserNameChanged(string value) => NotifyValidationChanged();
}
