/*
 * Reads and writes an IXFlightPlan as a JSON object with Version, ExpectedCameraSystem and
 * PlanLines properties, matched by the exact C# property names. Reading walks the object's tokens
 * and hands the PlanLines array back to the serializer with the same options, so any PlanLine
 * converter registered there applies to each line. Writing emits the three properties in that
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using static iXFlight.FlightManagement.Logics.Mission;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.JsonConverters;

internal class IXFlightPlanJsonConverter : JsonConverter<IXFlightPlan>
{
    public override IXFlightPlan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad IXFlightPlan json format");
        }

        IXFlightPlan ixFlightPlan = new IXFlightPlan();
        
        // loop until end of object
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) break;

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                // Moves from the property name to its value, which the case below then reads.
                reader.Read();
                
                // Names are case-sensitive. A property with any other name is not assigned.
                switch (propertyName)
                {
                    case nameof(IXFlightPlan.Version):
                        // GetString accepts a JSON string or null. Any other token type throws.
                        ixFlightPlan.Version = reader.GetString();
                        break;
                    case nameof(IXFlightPlan.ExpectedCameraSystem):
                        ixFlightPlan.ExpectedCameraSystem = reader.GetString();
                        break;
                    case nameof(IXFlightPlan.PlanLines):
                        ixFlightPlan.PlanLines = JsonSerializer.Deserialize<List<PlanLine>>(ref reader, options);
                        break;
                }
            }
        }

        // Properties absent from the JSON keep the values given by new IXFlightPlan().
        return ixFlightPlan;
    }

    public override void Write(Utf8JsonWriter writer, IXFlightPlan value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        writer.WriteString(nameof(IXFlightPlan.Version), value.Version);
        writer.WriteString(nameof(IXFlightPlan.ExpectedCameraSystem), value.ExpectedCameraSystem);
        
        writer.WritePropertyName(nameof(IXFlightPlan.PlanLines));
        JsonSerializer.Serialize(writer, value.PlanLines, options);

        writer.WriteEndObject();
    }
}
