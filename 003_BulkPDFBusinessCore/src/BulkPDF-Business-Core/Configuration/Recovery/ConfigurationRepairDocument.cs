/*
 * Keeps a configuration file as an editable JSON tree so that broken file references can be fixed
 * before loading. Read decrypts and parses the file. The constructor creates references for the
 * PDF and data source nodes, and these share the tree, so Apply and RemoveMissingElements edit it
 * in place. HasChanges compares the tree with a snapshot taken at reading or at the last save.
 * Both load methods resolve relative paths in a copy, so stored paths stay as they are.
 */
using System.Text.RegularExpressions;
using BulkPDF_Business_Core.FilenameGenerator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BulkPDF_Business_Core.Configuration.Recovery;

public sealed class ConfigurationRepairDocument
{
    private readonly string filePath;
    private readonly string baseDirectory;
    private readonly string? encryptionPassword;
    private readonly JObject root;
    private readonly List<ConfigurationFileReference> references = [];
    private JObject saved;

    private ConfigurationRepairDocument(string filePath, string baseDirectory, string? encryptionPassword, JObject root)
    {
        this.filePath = filePath;
        this.baseDirectory = baseDirectory;
        this.encryptionPassword = encryptionPassword;
        this.root = root;
        saved = (JObject)root.DeepClone();
        foreach (var kind in new[] { ConfigurationFileKind.Pdf, ConfigurationFileKind.DataSource })
        {
            // A missing or non-object node yields no reference, so References holds zero to two
            // entries, the PDF first.
            if (root[kind == ConfigurationFileKind.Pdf ? "PDFSource" : "DataSource"] is not JObject node)
                continue;
            references.Add(new ConfigurationFileReference
            {
                Kind = kind,
                StoredPath = (string?)node[kind == ConfigurationFileKind.Pdf ? "SourceFilePath" : "FilePath"] ?? string.Empty,
                Password = (string?)node["Password"],
                PdfSourceType = kind == ConfigurationFileKind.Pdf ? (string?)node["$type"] : null,
                DataSourceType = kind == ConfigurationFileKind.DataSource ? (string?)node["$type"] : null,
                BaseDirectory = baseDirectory,
                Root = root
            });
        }
    }

    public IReadOnlyList<ConfigurationFileReference> References => references;

    public bool HasChanges => !JToken.DeepEquals(root, saved);

    public static ConfigurationRepairDocument Read(string filePath, string baseDirectory, string? encryptionPassword)
    {
        var text = File.ReadAllText(filePath);
        if (encryptionPassword != null)
            text = EncryptionHelper.DecryptStringAESWithMD5HashKey(encryptionPassword, text);
        // Dates stay strings, so date-like values are saved exactly as they were read.
        using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
        return new ConfigurationRepairDocument(Path.GetFullPath(filePath), Path.GetFullPath(baseDirectory), encryptionPassword, JObject.Load(reader));
    }

    public void Apply(ConfigurationFileReference reference, string path, FileValidationResult validation)
    {
        reference.StoredPath = path;
        reference.Node[reference.PathProperty] = path;
        if (!reference.IsPdf)
            return;
        reference.Password = validation.Password;
        // Overwritten even with null, which drops a stored password that the accepted file did not
        // need.
        reference.Node["Password"] = validation.Password;
        if (validation.PdfSourceType == null)
            return;
        reference.PdfSourceType = validation.PdfSourceType;
        reference.Node["$type"] = validation.PdfSourceType;
    }

    public void RemoveMissingElements(ConfigurationFileReference reference, FileValidationResult validation)
    {
        // Matches are collected with ToList first, because removing tokens while enumerating them
        // would break the enumeration.
        foreach (var field in NormalFields(root).Where(x => validation.MissingPdfFields.Contains((string?)x["Name"] ?? string.Empty)).ToList())
            field.Remove();
        if (validation.MissingTables.Contains((string?)root["SelectedTableName"] ?? string.Empty))
            root["SelectedTableName"] = null;
        foreach (var column in ColumnReferences(root).Where(x => validation.MissingColumns.Contains((string)x!)).ToList())
        {
            // A filename part, recognised by its PartType, is removed whole. A value source only
            // has its column cleared, so {"DataSource":"City"} becomes {"DataSource":null}.
            if (column.Parent!.Parent is JObject part && part["PartType"] != null)
                part.Remove();
            else
                ((JProperty)column.Parent).Value = JValue.CreateNull();
        }
    }

    public Configuration20211011 LoadConfiguration()
    {
        var configuration = Deserialize(root);
        if (configuration.FilenameGenerator is PartsFilenameGenerator generator && HasDuplicateIdentifiers(generator))
            throw new InvalidDataException("The filename parts have duplicate identifiers.");
        return configuration;
    }

    public ConfigurationBestEffortLoadResult LoadConfigurationBestEffort()
    {
        // Works on a copy, so skipped elements never reach the stored tree, HasChanges or a save.
        var document = (JObject)root.DeepClone();
        var issues = new List<ConfigurationLoadIssue>();
        var settings = new JsonSerializerSettings(ConfigurationSerializer.Settings);
        var failedPaths = new List<string>();
        // Marking each error handled lets Json.NET carry on, so one pass collects every failing
        // path.
        settings.Error += (_, args) =>
        {
            failedPaths.Add(args.ErrorContext.Path ?? string.Empty);
            args.ErrorContext.Handled = true;
        };
        while (true)
        {
            failedPaths.Clear();
            JsonConvert.DeserializeObject<Configuration20211011>(document.ToString(), settings);
            // Each error path is cut to the member to drop: "NormalFields[3].Value" gives
            // "NormalFields[3]", and "FilenameGenerator.Parts[0].Data" gives "FilenameGenerator".
            var members = failedPaths
                .Select(x => Regex.Match(x, @"^(NormalFields|SpecialFields)\[\d+\]|^[^.\[]+").Value)
                .Where(x => x.Length > 0)
                .Distinct()
                .Select(x => (Path: x, Token: document.SelectToken(x)))
                .Where(x => x.Token != null)
                .ToList();
            // Every earlier pass removed at least one token, so the loop ends on any finite
            // document.
            if (members.Count == 0)
                break;
            // A top-level member goes with its property, and an array entry on its own. FieldName
            // uses the entry's Name, else its Description.
            foreach (var (path, token) in members)
            {
                issues.Add(new ConfigurationLoadIssue
                {
                    Kind = ConfigurationLoadIssueKind.Skipped,
                    Path = path,
                    FieldName = path.Contains('[') && token is JObject field ? (string?)field["Name"] ?? (string?)field["Description"] : null
                });
                (token!.Parent is JProperty property ? property : token).Remove();
            }
        }

        // This load also opens the referenced files and still throws if they fail.
        var configuration = Deserialize(document);
        if (configuration.FilenameGenerator is PartsFilenameGenerator generator && HasDuplicateIdentifiers(generator))
        {
            // Identifiers are renumbered by list position, e.g. [1, 1, 4] becomes [1, 2, 3].
            for (var i = 0; i < generator.Parts.Count; i++)
                generator.Parts[i].Identifer = i + 1;
            issues.Add(new ConfigurationLoadIssue { Kind = ConfigurationLoadIssueKind.Repaired, Path = "FilenameGenerator.Parts" });
        }

        return new ConfigurationBestEffortLoadResult { Configuration = configuration, Issues = issues };
    }

    public void SaveAtomically()
    {
        var text = root.ToString();
        if (encryptionPassword != null)
            text = EncryptionHelper.EncryptStringAESWithMD5HashKey(encryptionPassword, text);
        // The text goes to a sibling .tmp file first, so the target is replaced only after the
        // whole text has been written.
        var temporaryPath = filePath + ".tmp";
        File.WriteAllText(temporaryPath, text);
        File.Move(temporaryPath, filePath, overwrite: true);
        saved = (JObject)root.DeepClone();
    }

    internal static IEnumerable<JObject> NormalFields(JObject root)
        => root["NormalFields"]?.OfType<JObject>() ?? [];

    /// <summary>
    /// Collects every non-empty column name: string "DataSource" values of value sources, and
    /// "Data" of filename parts whose PartType is DataSource. The root "DataSource" node is an
    /// object, so it does not match.
    /// </summary>
    internal static IEnumerable<JValue> ColumnReferences(JObject root)
        => root.Descendants().OfType<JObject>()
            .Select(x => x["DataSource"] is JValue { Type: JTokenType.String } valueSource
                ? valueSource
                : x["PartType"]?.ToObject<FilenamePartType>() == FilenamePartType.DataSource ? x["Data"] as JValue : null)
            .Where(x => !string.IsNullOrEmpty((string?)x))
            .Cast<JValue>();

    private Configuration20211011 Deserialize(JObject document)
    {
        var resolved = (JObject)document.DeepClone();
        foreach (var reference in references)
        {
            if (resolved[reference.IsPdf ? "PDFSource" : "DataSource"] is JObject node && (string?)node[reference.PathProperty] is { } path)
                node[reference.PathProperty] = reference.ResolvePath(path);
        }

        return ConfigurationSerializer.Instance.Deserialize(resolved.ToString());
    }

    private static bool HasDuplicateIdentifiers(PartsFilenameGenerator generator)
        => generator.Parts.Select(x => x.Identifer).Distinct().Count() != generator.Parts.Count;
}
