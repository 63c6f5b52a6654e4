// Stand-in for Json.NET Schema (AGPL or paid, not used here): only the members that MFTSoftware's
// JsonSchemaValidator calls, handing the validation on to NJsonSchema.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Newtonsoft.Json.Schema
{
    public class JSchema
    {
        internal NJsonSchema.JsonSchema schema;

        public static JSchema Parse(string json)
        {
            return new JSchema { schema = NJsonSchema.JsonSchema.FromJsonAsync(json).GetAwaiter().GetResult() };
        }
    }

    public class ValidationError
    {
        public string Message { get; set; }
    }

    public static class JSchemaExtensions
    {
        /// <summary>
        /// True when the token fits the schema; errors gets every error found.
        /// </summary>
        public static bool IsValid(this JToken source, JSchema schema, out IList<ValidationError> errors)
        {
            errors = schema.schema.Validate(source).Select(e => new ValidationError { Message = e.ToString() }).ToList();
            return errors.Count == 0;
        }
    }
}
