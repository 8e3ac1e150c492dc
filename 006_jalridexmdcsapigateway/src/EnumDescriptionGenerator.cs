/*
 * Swagger document filter that finds every enum schema in the generated OpenAPI document and
 * appends a list pairing each numeric value with its member name. The member names come from a
 * type in the loaded assemblies whose simple name matches the schema name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using JetBrains.Annotations;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal class EnumDescriptionGenerator : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            foreach (var (schemaName, schemaValue) in swaggerDoc.Components.Schemas.Where(x => x.Value?.Enum?.Count > 0))
            {
                var enumList = schemaValue.Enum;
                if (enumList != null && enumList.Count > 0)
                {
                    // "+=" appends to any existing description. For example, values 0 and 1 on a
                    // schema named Color, matched to a Color enum, add "0 = Red, 1 = Green".
                    schemaValue.Description += GetEnumDescription(enumList, schemaName);
                }
            }
        }

        private static string GetEnumDescription(IEnumerable<IOpenApiAny> enumOptions, string enumName)
        {
            var enumType = GetEnumType(enumName);

            if (enumType != null)
            {
                // The cast assumes integer enum values, so a schema holding string values would
                // throw InvalidCastException here.
                var result = enumOptions
                    .Cast<OpenApiInteger>()
                    .Select(enumOption => enumOption.Value)
                    .Select(enumInt => $"{enumInt} = {Enum.GetName(enumType, enumInt)}");

                return string.Join(", ", result);
            }

            return string.Empty;
        }

        private static Type GetEnumType(string enumName)
        {
            // The first type with a matching simple name is used, whatever its namespace and
            // whether or not it is an enum; if none matches, the description is left unchanged.
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => x.GetTypes())
                .FirstOrDefault(x => string.Equals(x.Name, enumName));
        }
    }
}
