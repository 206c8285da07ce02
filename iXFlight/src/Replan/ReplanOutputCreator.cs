using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using P1Infrastructure.Logging;

namespace iXFlight.Replan;

/// <summary>
/// Writes a refly request as indented JSON into the flight-plan folder. The file is Replan.json
/// when called during flight and Subplan.json otherwise. It holds the plan's folder name and, for
/// each line number, the list of point indices. For example, {3: [1, 2]} is written as
/// "ReflyItems": [{"Line": 3, "Points": [1, 2]}]. The full file path is returned; on any failure
/// the partial file is deleted and the exception is rethrown.
/// </summary>
internal class ReplanOutputCreator
{
    public static string CreateReflyJson(string flightPlanFolder, Dictionary<int, List<int>> reflyItems, bool whileFlying = false)
    {
        var fileName = "";
        try
        {
            Logger.LogDebug("ReflyOutputCreator: start creating refly json");
            
            // The file name is set before opening, so the outer catch can still find and delete
            // the file if a later step fails.
            if (whileFlying)
                fileName = flightPlanFolder + @"\Replan.json";
            else
                fileName = flightPlanFolder + @"\Subplan.json";

            // FileMode.Create truncates any earlier file with the same name.
            var fileStream = File.Open(fileName, FileMode.Create);
            var options = new JsonWriterOptions //target to web JSON standard
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                Indented = true
            };
            var jsonWriter = new Utf8JsonWriter(fileStream, options);

            try
            {
                jsonWriter.WriteStartObject();

                // Only the last folder segment is written, not the full path.
                var flightPlan = new DirectoryInfo(flightPlanFolder).Name;
                jsonWriter.WriteString("FlightPlan", flightPlan);

                jsonWriter.WritePropertyName("ReflyItems");
                jsonWriter.WriteStartArray();

                foreach (var reflyLine in reflyItems)
                {
                    jsonWriter.WriteStartObject();
                    jsonWriter.WriteNumber("Line", reflyLine.Key);
                    
                    jsonWriter.WritePropertyName("Points");
                    jsonWriter.WriteStartArray();

                    foreach (var pointIndex in reflyLine.Value)
                    {
                        jsonWriter.WriteNumberValue(pointIndex);
                    }

                    jsonWriter.WriteEndArray();
                    jsonWriter.WriteEndObject();
                }

                jsonWriter.WriteEndArray();

                jsonWriter.WriteEndObject();


            }
            catch (Exception ex)
            {
                Logger.LogError("ReflyOutputCreator: failed creating json " + ex.Message);
                // Rethrows to the outer catch, which deletes the incomplete file; the finally
                // block still runs first to close the stream.
                throw;
            }
            finally
            {
                // Flush writes out any buffered JSON before the stream is closed, even on failure.
                jsonWriter.Flush();
                jsonWriter.Dispose();
                fileStream.Close();
                fileStream.Dispose();
            }
            Logger.LogDebug("ReflyOutputCreator: finished refly json creation");
            return fileName;

        }
        catch (Exception e)
        {
            Logger.LogError("ReplanOutputCreater failed to open file " + e.Message);
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ReplanOutputCreater: Could not delete Refly json. " + ex.Message);
            }
            
            // The caller receives the original exception; no file name is returned on failure.
            throw;
        }
        
    }
}
