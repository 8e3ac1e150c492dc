/*
 * Appends Terraform HCL fragments to a StringBuilder, one property or header per line, and the
 * resource classes build their blocks with it. Values are written verbatim, so quoting depends on
 * the method. Strings are quoted unless flagged as expressions, and these helpers never quote
 * array or dictionary entries.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

internal static class StringBuilderExtensions
{
    public static void AddTerraformStringProperty(this StringBuilder builder,
                                                  KeyValuePair<string, string> pair,
                                                  bool isTerraformVariable = false)
    {
        var (property, value) = pair;
        // ("name", "x") gives name = "x"; with the flag set it gives name = x, which Terraform
        // reads as an expression.
        builder.AppendLine(isTerraformVariable
                               ? $"{property} = {value}"
                               : $"{property} = \"{value}\"");
    }

    public static void AddTerraformStringArrayProperty(this StringBuilder builder,
                                                       KeyValuePair<string, string[]> pair)
    {
        var (property, values) = pair;
        // Values ["a","b"] give property=[a,b]; an empty array gives property=[].
        builder.Append(property)
               .Append("=[")
               .AppendJoin(",", values)
               .AppendLine("]");
    }

    public static void AddTerraformDictionaryProperty(this StringBuilder builder,
                                                      KeyValuePair<string,
                                                          Dictionary<string, string>> pair)
    {
        var counter = 0;
        var valuesBuilder = new StringBuilder();
        foreach (var (key, value) in pair.Value)
        {
            valuesBuilder.Append(key).Append(" = ").Append(value);
            // The comma follows every entry except the last, so {a:1,b:2} gives key={a = 1,b = 2},
            // and an empty dictionary gives key={}.
            if (counter < pair.Value.Count - 1)
                valuesBuilder.Append(',');
            counter++;
        }

        builder.Append(pair.Key)
               .Append("={")
               .Append(valuesBuilder)
               .AppendLine("}");
    }

    public static void AddTerraformNumberProperty(this StringBuilder builder,
                                                  KeyValuePair<string, int> pair)
    {
        var (property, value) = pair;
        builder.Append(property)
               .Append(" = ")
               .Append(value)
               .AppendLine();
    }

    public static void AddTerraformBooleanProperty(this StringBuilder builder,
                                                   KeyValuePair<string, bool> pair)
    {
        var (property, value) = pair;
        builder.Append(property)
               .Append(" = ")
               .AppendLine(value.ToString().ToLower());
    }

    public static void AddResourceHeader(this StringBuilder builder,
                                         string resourceType,
                                         string resourceName)
    {
        builder.Append("resource \"")
               .Append(resourceType)
               .Append("\" \"")
               .Append(resourceName)
               .AppendLine("\" {");
    }

    public static void AddResourceHeaderAndName(this StringBuilder builder,
                                                string resourceType,
                                                string resourceName)
    {
        // The trailing space indents the caller's first property, and the caller still has to
        // append the closing brace.
        builder.AddResourceHeader(resourceType, resourceName);
        builder.Append(' ');
        builder.AddTerraformStringProperty(new KeyValuePair<string, string>("name", resourceName));
        builder.Append(' ');
    }
}
