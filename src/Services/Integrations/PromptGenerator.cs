using System.Text;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;

namespace Bridatec.Services.Integrations;

/// <summary>
/// Builds the schema part of an AI report's prompt: the columns of the chosen tables and views,
/// read from the data connection, put into the model's prompt template at {Schema}, with the
/// source's name at {Source}.
/// </summary>
public class PromptGenerator
{
    public const string SchemaPlaceholder = "{Schema}";
    public const string SourcePlaceholder = "{Source}";

    public async Task<string> GeneratePrePrompt(ConnectionViewModel dataConnection, List<string> tables, List<string> views, string promptTemplate)
    {
        var schema = new StringBuilder();
        await using var connection = ReportDataAccess.CreateConnection(dataConnection.ConnectionSourceCodeId!.Value, dataConnection.ConnectionModel.ConnectionString);
        await connection.OpenAsync();
        foreach (var name in tables.Concat(views))
        {
            await using var command = connection.CreateCommand();
            command.CommandText = $"select * from {name} where 1 = 0";
            await using var reader = await command.ExecuteReaderAsync();
            var columns = (await reader.GetColumnSchemaAsync()).Select(x => $"{x.ColumnName} {x.DataTypeName}");
            schema.AppendLine($"{name}({string.Join(", ", columns)})");
        }

        var template = string.IsNullOrWhiteSpace(promptTemplate) ? SchemaPlaceholder : promptTemplate;
        if (!template.Contains(SchemaPlaceholder))
            template += "\n" + SchemaPlaceholder;
        return template.Replace(SourcePlaceholder, dataConnection.ConnectionSourceDisplayName).Replace(SchemaPlaceholder, schema.ToString().TrimEnd());
    }

    /// <summary>An estimate of the prompt's tokens: about four characters a token.</summary>
    public static int CountTokens(string prompt) => string.IsNullOrEmpty(prompt) ? 0 : (prompt.Length + 3) / 4;
}
