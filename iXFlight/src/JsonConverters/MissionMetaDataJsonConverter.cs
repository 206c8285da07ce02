/*
 * Reads and writes MissionMetaData as a flat JSON object of five string properties keyed by
 * nameof, so renaming a member changes its JSON key. Read requires the reader on a StartObject,
 * starts from a new MissionMetaData and sets only the recognized properties it finds, so absent
 * keys keep the constructor's values. Write always emits all five keys in a fixed order. The
 * converter keeps no state between calls.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using static iXFlight.FlightManagement.Logics.Mission;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.JsonConverters;

/// <summary>
/// Converts MissionMetaData to and from a JSON object with all-string properties named after the C#
/// members.
/// </summary>
internal class MissionMetaDataJsonConverter : JsonConverter<MissionMetaData>
{
    public override MissionMetaData? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Any other starting token, such as an array or a string, throws before anything is
        // created.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad MissionMetaData json format");
        }

        MissionMetaData missionMetaData = new MissionMetaData();
        
        // Reading stops at this object's EndObject, leaving the reader positioned on it.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                return missionMetaData;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                // Step onto the value token; a non-string value makes GetString throw.
                reader.Read();
                
                // Unrecognized names are not skipped, so for an object or array value the loop
                // walks into it, where a nested matching name would be assigned and a nested
                // EndObject would end the read early.
                switch (propertyName)
                {
                    case nameof(MissionMetaData.CreationTime):
                        // A JSON null value gives a null string, matching what Write emits for
                        // null members.
                        missionMetaData.CreationTime = reader.GetString();
                        break;
                    case nameof(MissionMetaData.SoftwareVersion):
                        missionMetaData.SoftwareVersion = reader.GetString();
                        break;
                    case nameof(MissionMetaData.ProjectFolder):
                        missionMetaData.ProjectFolder = reader.GetString();
                        break;
                    case nameof(MissionMetaData.MissionDirectory):
                        missionMetaData.MissionDirectory = reader.GetString();
                        break;
                    case nameof(MissionMetaData.FlightPlanName):
                        missionMetaData.FlightPlanName = reader.GetString();
                        break;
                }
            }
        }

        // Reached only if the reader runs out of tokens before this object's EndObject.
        return missionMetaData;
    }

    public override void Write(Utf8JsonWriter writer, MissionMetaData value, JsonSerializerOptions options)
    {
        // Read accepts the keys in any order, so this order is not required for a round trip.
        writer.WriteStartObject();

        // Null strings are written as JSON null.
        writer.WriteString(nameof(MissionMetaData.CreationTime), value.CreationTime);
        writer.WriteString(nameof(MissionMetaData.SoftwareVersion), value.SoftwareVersion);
        writer.WriteString(nameof(MissionMetaData.ProjectFolder), value.ProjectFolder);
        writer.WriteString(nameof(MissionMetaData.MissionDirectory), value.MissionDirectory);
        writer.WriteString(nameof(MissionMetaData.FlightPlanName), value.FlightPlanName);
        
        writer.WriteEndObject();
    }
}
