/*
 * Checks whether a JSON settings object holds a DriftCalibration object whose
 * reducedCollisionCrossSection entry is a JSON array.
 */
using Newtonsoft.Json.Linq;

namespace UnifiReader
{
    public class UepDriftAndCcsCalibrationSettingsReader
    {
        public static bool ContainsNonNullReducedCollisionCrossSectionArray(JObject settings)
        {
            JToken driftCalibrationJToken;
            if (!settings.TryGetValue("DriftCalibration", out driftCalibrationJToken) ||
                driftCalibrationJToken.Type != JTokenType.Object)
            {
                return false;
            }

            JObject driftCalibrationJObject = (JObject)driftCalibrationJToken;

            JToken reducedCollisionCrossSectionJToken;
            // A missing key, a DriftCalibration that is not an object, or an explicit JSON null
            // (token type Null, not Array) all give false.
            return driftCalibrationJObject.TryGetValue("reducedCollisionCrossSection", out reducedCollisionCrossSectionJToken) &&
                reducedCollisionCrossSectionJToken.Type == JTokenType.Array;
        }
    }
}
