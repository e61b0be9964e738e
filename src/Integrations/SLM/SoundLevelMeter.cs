/*
 * Drives a networked sound level meter over HTTP with Basic authentication and reads sound levels
 * from it. Connect must succeed before the tone and narrow-band methods are used. It loads a
 * template, selects the input channel and fills frequencyValues with the meter's band labels,
 * converted to Hz and sorted ascending. Those methods pick a position in that list and read the
 * same position from the meter's per-band array. Each level method polls about once a second,
 * divides the integer readings by 100 and averages them. Failures come back as false, NaN, empty
 * or int.MaxValue results rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BGC.Web;
using BGC.Web.Utility;
using LightJson;

namespace Integrations.SLM
{
    public class SoundLevelMeter
    {
        readonly string ipAddress;
        /// <summary>
        /// Holds only the Basic authorization header, built once in the constructor and passed with
        /// every PUT and POST.
        /// </summary>
        readonly IDictionary<string, string> headers;
        /// <summary>
        /// JSON body sent with the Reset command. It is built once because it never changes.
        /// </summary>
        readonly string confirmBody;
        /// <summary>
        /// Gates the file log and the per-request URL and body tracing. Console warnings and errors
        /// are written whether or not it is set.
        /// </summary>
        readonly bool exhaustiveLogging;
        private LocalLogger _logger;
        /// <summary>
        /// Created on first use. Every path that reaches Logger first returns early when
        /// exhaustiveLogging is false, so no LocalLogger is ever made in that case.
        /// </summary>
        private LocalLogger Logger => _logger ?? (_logger = new LocalLogger("PodLogs", "SLM"));

        /// <summary>
        /// Band list filled by GetFrequencies and sorted ascending by Hz. It stays empty until
        /// Connect has fetched the frequencies.
        /// </summary>
        readonly List<FrequencyValue> frequencyValues = new List<FrequencyValue>();
        /// <summary>
        /// Builds a new list on each read, so callers cannot change the internal bands through it.
        /// </summary>
        public List<double> SupportedFrequencies => frequencyValues.Select(fv => fv.frequency).ToList();

        /// <summary>
        /// Only prepares credentials and bodies here; no request is sent until Connect.
        /// </summary>
        public SoundLevelMeter(string ipAddress, string userName, string password, bool exhaustiveLogging)
        {
            this.ipAddress = ipAddress;
            this.exhaustiveLogging = exhaustiveLogging;

            // Basic authentication credential: the UTF-8 bytes of "userName:password",
            // base64-encoded and prefixed with "Basic " below.
            string combined = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            this.headers = new Dictionary<string, string>()
            {
                ["authorization"] = "Basic " + combined
            };

            this.confirmBody = new JsonObject()
            {
                ["QueryUser"] = new JsonArray()
                {
                    new JsonObject()
                    {
                        ["QueryAnswer"] = "Yes"
                    }
                }
            }.ToString();

            // Written to the file log only when exhaustiveLogging is set.
            LogDebug("SLM Instantiated for ip " + ipAddress);
        }

        /// <summary>
        /// Runs three steps in order: load the template, set ChannelUsed, then fetch the band list.
        /// It returns false at the first step that fails. The CPBBandwidth read after that is only
        /// logged, so an empty result there does not affect success. Cancellation and any stray
        /// exception also give false.
        /// </summary>
        public async Task<bool> Connect(string channel, CancellationToken cancellationToken)
        {
            try
            {
                LogDebug("SLM connecting to channel " + channel);
                // Load Template (default SLM)
                WebRequestResponse response;
                // Any exception from this PUT, cancellation included, is logged as an error here
                // and ends with false, so the outer catches never see it.
                try { response = await Put("/Remote/Commands/LoadTemplateCommand", new JsonObject(){["Value"] = "\\CPB"}.ToString(), cancellationToken); }
                catch (Exception ex) { LogError($"Connect LoadTemplateCommand Exception: {ex}"); return false; }
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    // A 400 reply is not treated as failure. The method waits five seconds and
                    // carries on. That delay is not given the cancellation token, so cancelling
                    // does not shorten it.
                    if (response.StatusCode == 400)
                    {
                        LogWarning("Connect SLM technically responded with error code 400, but it often completes anyway. Waiting.");
                        await Task.Delay(5000);
                    }
                    else
                    {
                        LogWarning("Connect LoadTemplateCommand Error: " + response.Error);
                        return false;
                    }
                }

                // Set Channel
                JsonArray parameters = new JsonArray()
                {
                    new JsonObject()
                    {
                        ["Name"] = "ChannelUsed",
                        ["Value"] = channel
                    }
                };
                // SetParams wraps this array as {"Parameters": [...]} and PUTs it to
                // /Remote/Setup.
                if (!await SetParams(parameters, cancellationToken)) { LogError("ERROR: Failed to set params."); return false; }

                // Populate Valid Frequencies
                if (!await GetFrequencies(cancellationToken)) { LogError("ERROR: Failed to get frequencies."); return false; }
                LogDebug("Frequencies: " + string.Join(", ", frequencyValues.Select(fv => fv.frequency)));
                // GetStringData returns string.Empty on any failure, so an empty value is logged
                // here without stopping the connection.
                string bandwidth = await GetStringData("CPBBandwidth", cancellationToken);
                LogDebug("CPBBandwidth: " + bandwidth);

                // done
                LogDebug("Connection Success");
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                LogException(ex, "Connecting to SLM");
                return false;
            }
        }

        /// <summary>
        /// Sends every parameter in one PUT. The result is true only when the web request itself
        /// reports success; the reply body is not inspected.
        /// </summary>
        async Task<bool> SetParams(JsonArray parameters, CancellationToken cancellationToken)
        {
            /*
                Example Params:
                [
                    {
                        "Name":"LACZeqHigherFrequency",
                        "Value":"1 kHz"
                    },
                    {
                        "Name":"LACZeqLowerFrequency",
                        "Value":"50 Hz"
                    }
                ]
            */

            try
            {
                JsonObject query = new JsonObject()
                {
                    ["Parameters"] = parameters
                };
                string queryBody = query.ToString();

                WebRequestResponse response = await Put("/Remote/Setup", queryBody, cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("SetParams PUT Setup Command Error: " + response.Error);
                    return false;
                }

                LogDebug("SetParams Success");
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                LogException(ex, "SetParams");
                return false;
            }
        }

        /// <summary>
        /// Reads the allowed values of the lower and higher frequency parameters and merges them
        /// into frequencyValues. The list is cleared before the request, so after a failure partway
        /// through it may be empty or only partly filled.
        /// </summary>
        async Task<bool> GetFrequencies(CancellationToken cancellationToken)
        {
            try
            { 
                frequencyValues.Clear();

                // Asks for each parameter's ValueDomain, which the parsing below reads as an array
                // of band labels such as "50 Hz" or "1 kHz".
                JsonObject queryObj = new JsonObject()
                {
                    ["ValueDomain"] = true,
                    ["EnumAsInt"] = false,
                    ["Parameters"] = new JsonArray()
                    {
                        new JsonObject()
                        {
                            ["Name"] = "LACZeqLowerFrequency"
                        },
                        new JsonObject()
                        {
                            ["Name"] = "LACZeqHigherFrequency"
                        }
                    }
                };
                string queryBody = queryObj.ToString();

                WebRequestResponseWithHandler wrr = await Post("/Remote/Setup", queryBody, "application/json", cancellationToken);
                if (wrr.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetFrequencies POST Setup Command Error: " + wrr.Error);
                    return false;
                }

                /*
                  Example Response Body:
                    {
                        "Parameters":
                        [
                            {
                                "ValueDomain"   : [ "0.4 Hz", "0.5 Hz" ],
                                "Name"          : "LACZeqHigherFrequency"
                            },
                            {
                                "ValueDomain"   : ["0.4 Hz", "0.5 Hz"],
                                "Name"          : "LACZeqLowerFrequency"
                            }
                        ]
                    }
                */

                JsonObject responseObj = (JsonObject)wrr.DownloadAsJsonValue;
                // If the body is not a JSON object, the cast above throws instead, and the outer
                // catch returns false.
                if (!responseObj.ContainsKey("Parameters"))
                {
                    LogWarning("GetFrequencies POST Setup Command Error: No Data Received");
                    return false;
                }

                JsonObject lowerFreqObj = null;
                JsonObject higherFreqObj = null;
                // Each entry is cast to JsonObject. If a name appears twice, the later entry
                // replaces the earlier one.
                foreach (JsonObject param in responseObj["Parameters"].AsJsonArray)
                {
                    if (param["Name"] == "LACZeqLowerFrequency") lowerFreqObj = param;
                    else if (param["Name"] == "LACZeqHigherFrequency") higherFreqObj = param;
                    else LogWarning($"GetFrequencies POST Setup Command Error: Received unexpected parameter {param["Name"]}");
                }
                // Both parameters must be present; one list alone is treated as failure.
                if (lowerFreqObj == null || higherFreqObj == null)
                {
                    LogError("GetFrequencies POST Setup Command Error: Failed to receive all expected frequency data.");
                    return false;
                }

                // Labels from the lower list are all added, even repeats within it. Only the
                // higher list is filtered against labels already seen, and the match is on the
                // exact string. Example: lower [50 Hz, 63 Hz] and higher [63 Hz, 80 Hz] give 50,
                // 63, 80. "1 kHz" and "1000 Hz" would both be kept.
                HashSet<string> checkDuplicates = new HashSet<string>(); // GetFrequency data SHOULD be the same in both lists
                foreach (string freqString in lowerFreqObj["ValueDomain"].AsJsonArray)
                {
                    // Possible units: Hz, kHz
                    frequencyValues.Add(new FrequencyValue(freqString));
                    checkDuplicates.Add(freqString);
                }
                foreach (string freqString in higherFreqObj["ValueDomain"].AsJsonArray)
                {
                    // Possible units: Hz, kHz
                    if (checkDuplicates.Add(freqString))
                    {
                        frequencyValues.Add(new FrequencyValue(freqString));
                    }
                }
                // Ascending order is required by GetIndexOfBestFit, which stops scanning at the
                // first band above the request.
                frequencyValues.Sort((FrequencyValue x, FrequencyValue y) => x.frequency.CompareTo(y.frequency));

                LogDebug("GetFrequencies success.");
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                LogException(ex, "Retrieving frequencies");
                return false;
            }
        }

        /// <summary>
        /// Reads one named value from /Remote/Data and returns it only if it is a JSON string.
        /// Every failure, cancellation included, returns string.Empty.
        /// </summary>
        async Task<string> GetStringData(string name, CancellationToken cancellationToken)
        {
            try
            {
                string queryBody = new JsonObject()
                {
                    ["Value"] = true,
                    ["Parameters"] = new JsonArray()
                    {
                        new JsonObject()
                        {
                            ["Name"] = name
                        }
                    }
                }.ToString();

                // Post returns a cancelled task when the token fires, and awaiting that throws
                // into the cancellation catches below.
                WebRequestResponseWithHandler response = await Post("/Remote/Data", queryBody, "application/json", cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetStringData POST Data Command Error: " + response.Error);
                    return string.Empty;
                }

                /*
                  Example Response Body:
                    {
                        "Parameters":
                        [
                            {
                                "Value": "Ovhl",
                                "Unit": "Oct",
                                "Name": "CPBBandwidth"
                            }
                        ]
                    }
                */

                JsonObject responseObj = (JsonObject)response.DownloadAsJsonValue;
                LogDebug($"GetStringData \"{name}\" response: {responseObj}.");
                if (!responseObj.ContainsKey("Parameters"))
                {
                    LogWarning("GetStringData POST Data Command Error: No Data Received");
                    return string.Empty;
                }

                // Only the first parameter of the reply is read. An empty array throws here and
                // ends in the general catch with string.Empty.
                JsonObject paramObj = (JsonObject)responseObj["Parameters"].AsJsonArray[0];
                if (!paramObj.ContainsKey("Value"))
                {
                    LogWarning("GetStringData POST Data Command Error: Expected Int, Received No Value");
                    return string.Empty;
                }

                // A numeric or other non-string value is rejected rather than converted.
                if (!paramObj["Value"].IsString)
                {
                    LogWarning($"GetStringData POST Data Command Error: Expected String received {paramObj["Value"].Type}");
                    return string.Empty;
                }

                LogDebug("GetStringData \"" + name + "\" success. Result: " + paramObj["Value"].AsString);
                return paramObj["Value"].AsString;
            }
            catch (TaskCanceledException) { return string.Empty; }
            catch (OperationCanceledException) { return string.Empty; }
            catch (Exception ex)
            {
                LogException(ex, "GetStringData \"" + name + "\"");
                return string.Empty;
            }
        }

        /// <summary>
        /// Band label parsed into Hz, e.g. "31.5 Hz" gives 31.5 and "1.25 kHz" gives 1250.
        /// The meter writes a decimal point whatever this machine's culture is.
        /// </summary>
        struct FrequencyValue
        {
            public double frequency;
            public string label;

            /// <summary>
            /// Example: "0.4 Hz" strips three characters and gives 0.4. "2 kHz" strips four and
            /// gives 2000. The " Hz" test comes first, but " kHz" labels do not end with " Hz"
            /// because of the k, so the order does not misparse.
            /// </summary>
            public FrequencyValue(string label)
            {
                this.label = label;
                if (label.EndsWith(" Hz"))
                {
                    // The invariant culture keeps "31.5" parsing as 31.5 on machines whose culture
                    // uses a decimal comma.
                    frequency = double.Parse(label.Substring(0, label.Length - 3), CultureInfo.InvariantCulture);
                }
                else if (label.EndsWith(" kHz"))
                {
                    frequency = 1000.0 * double.Parse(label.Substring(0, label.Length - 4), CultureInfo.InvariantCulture);
                }
                else
                {
                    throw new Exception("Unable to pase Frequency Label: " + label);
                }
            }
        }

        /// <summary>
        /// Same request shape as GetStringData, but it accepts only an integer value. int.MaxValue
        /// is the failure result for every error path, and GetBroadBandLevelSPL skips readings
        /// equal to it.
        /// </summary>
        async Task<int> GetIntData(string name, CancellationToken cancellationToken)
        {
            try
            {
                string queryBody = new JsonObject()
                {
                    ["Value"] = true,
                    ["Parameters"] = new JsonArray()
                    {
                        new JsonObject()
                        {
                            ["Name"] = name
                        }
                    }
                }.ToString();

                WebRequestResponseWithHandler response = await Post("/Remote/Data", queryBody, "application/json", cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntData POST Data Command Error: " + response.Error);
                    return int.MaxValue;
                }

                /*
                  Example Response Body:
                    {
                        "Parameters":
                        [
                            {
                                "Value": 970,
                                "Unit": "dB(2 µsec exp)",
                                "Name": "LACF(100ms)"
                            }
                        ]
                    }
                */

                JsonObject responseObj = (JsonObject)response.DownloadAsJsonValue;
                LogDebug($"GetIntData \"{name}\" response: {responseObj}.");
                if (!responseObj.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntData POST Data Command Error: No Data Received");
                    return int.MaxValue;
                }

                JsonObject paramObj = (JsonObject)responseObj["Parameters"].AsJsonArray[0];
                if (!paramObj.ContainsKey("Value"))
                {
                    LogWarning("GetIntData POST Data Command Error: Expected Int, Received No Value");
                    return int.MaxValue;
                }

                // A fractional or string value is rejected here rather than truncated.
                if (!paramObj["Value"].IsInteger)
                {
                    LogWarning($"GetIntData POST Data Command Error: Expected Int received {paramObj["Value"].Type}");
                    return int.MaxValue;
                }

                LogDebug($"GetIntData \"{name}\" success. Result: {paramObj["Value"].AsInteger}");
                return paramObj["Value"].AsInteger;
            }
            catch (TaskCanceledException) { return int.MaxValue; }
            catch (OperationCanceledException) { return int.MaxValue; }
            catch (Exception ex)
            {
                LogException(ex, "GetIntData \"" + name + "\"");
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Reads one per-band array from /Remote/Data. Any failure, including a missing or
        /// non-array value, gives an empty array, which the band-level methods treat as no reading.
        /// </summary>
        async Task<int[]> GetIntArrayData(string name, CancellationToken cancellationToken)
        {
            try
            {
                string queryBody = new JsonObject()
                {
                    ["Value"] = true,
                    ["Parameters"] = new JsonArray()
                    {
                        new JsonObject()
                        {
                            ["Name"] = name
                        }
                    }
                }.ToString();

                WebRequestResponseWithHandler response = await Post("/Remote/Data", queryBody, "application/json", cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntArrayData POST Data Command Error: " + response.Error);
                    return Array.Empty<int>();
                }

                /*
                  Example Response Body:
                    {
                        "Parameters":
                        [
                            {
                                "Value": [ 640, ..., 970 ],
                                "Unit": "0.01 dB(2 µsec exp)",
                                "Name": "CPBLACZF(100ms)"
                            }
                        ]
                    }
                */


                JsonObject responseObj = (JsonObject)response.DownloadAsJsonValue;
                LogDebug($"GetIntArrayData \"{name}\" response: {responseObj}.");
                if (!responseObj.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: No Data Received");
                    return Array.Empty<int>();
                }

                JsonObject paramObj = (JsonObject)responseObj["Parameters"].AsJsonArray[0];
                if (!paramObj.ContainsKey("Value"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: Expected Int, Received No Value");
                    return Array.Empty<int>();
                }

                if (!paramObj["Value"].IsJsonArray)
                {
                    LogWarning($"GetIntArrayData POST Data Command Error: Expected Int received {paramObj["Value"].Type}");
                    return Array.Empty<int>();
                }

                JsonArray values = paramObj["Value"].AsJsonArray;
                // The result keeps the meter's own element order. The band methods index it with
                // positions from the sorted frequencyValues list.
                int[] outValues = new int[values.Count];
                for (int i = 0; i < values.Count; i++)
                {
                    outValues[i] = values[i].AsInteger;
                }

                LogDebug("GetIntArrayData \"" + name + "\" success. Result: [" + string.Join(',', outValues) + "].");
                return outValues;
            }
            catch (TaskCanceledException) { return Array.Empty<int>(); }
            catch (OperationCanceledException) { return Array.Empty<int>(); }
            catch (Exception ex)
            {
                LogException(ex, "GetIntArrayData \"" + name + "\"");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Index of the supported band nearest to frequency by ratio, with ties going to the lower
        /// band. Example: with 800 and 1000, a request of 900 gives ratios 1.125 and 1.111, so it
        /// picks 1000. The list must not be empty. A request below the first band or above the last
        /// one gets that edge band.
        /// </summary>
        int GetIndexOfBestFit(double frequency)
        {
            // The scan stops at the first band equal to or above the request. An exact match
            // returns at once.
            int index = 0;
            for (; index < frequencyValues.Count; index++)
            {
                if (frequencyValues[index].frequency == frequency) return index;
                if (frequencyValues[index].frequency > frequency) break;
            }
            // Also reached when the list is empty, so an empty list yields 0 rather than an
            // exception.
            if (index == 0) return 0;
            if (index == frequencyValues.Count) return index - 1;
            // Both ratios are at least 1, so the comparison is by distance on a log scale.
            // Example: for 894.43 between 800 and 1000, both ratios are about 1.118, and the tie
            // goes to the lower band.
            double lowerDiff = frequency / frequencyValues[index - 1].frequency;
            double higherDiff = frequencyValues[index].frequency / frequency;
            return lowerDiff <= higherDiff ? index - 1 : index;
        }

        /// <summary>
        ///     Returns the level of the tone with the closes frequency (in SPL). Blocks for specified duration to get readings off SLM.
        /// </summary>
        public async Task<double> GetToneLevelSPL(double frequency, double duration, CancellationToken cancellationToken)
        {
            try
            {
                // The band is chosen once, before polling, from whatever list the last Connect
                // left.
                int index = GetIndexOfBestFit(frequency);
                // Readings in dB that are later averaged arithmetically. Failed polls add nothing
                // to this list.
                List<double> lastMeasurements = new List<double>();

                double totalWaitTime = 0;
                // Every poll counts toward duration, also one whose reply misses the 2 s timeout,
                // so the loop ends while the meter is unresponsive.
                while (totalWaitTime < duration)
                {
                    // Polls once per second; each loop adds one to totalWaitTime, so duration is
                    // effectively a number of polls.
                    await Task.Delay(1000, cancellationToken);

                    Task<int[]> slmDataTask = GetIntArrayData("CPBLACZF(100ms)", cancellationToken);
                    totalWaitTime += 1;
                
                    // The two-second delay is not tied to the token. A late reply is dropped from
                    // the average, but the request itself is not cancelled and may still finish in
                    // the background.
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {                        

                        // The task has already finished, and GetIntArrayData catches its own
                        // exceptions, so Result yields an array rather than throwing.
                        int[] responseValues = slmDataTask.Result;
                        if (responseValues.Length > 0)
                        {
                            // Raw values are hundredths of a dB, so 6400 becomes 64.0. If the
                            // array is shorter than index+1, the exception reaches the outer catch
                            // and the whole call returns NaN, discarding earlier readings.
                            double dB2uSecMeasurement = responseValues[index] / 100.0;
                            lastMeasurements.Add(dB2uSecMeasurement);
                        }
                    }
                }

                // Also the result when duration is zero or negative, since then the loop never
                // polls.
                if (lastMeasurements.Count == 0) return double.NaN;

                double avg = lastMeasurements.Average();
                Log($"Tone {frequency} Hz: {avg}dB SPL");
                return avg;
            }
            catch (TaskCanceledException) { return double.NaN; }
            catch (OperationCanceledException) { return double.NaN; }
            catch (Exception ex)
            {
                LogException(ex, $"GetToneLevel {frequency} Hz {duration} s");
                return double.NaN;
            }
        }

        /// <summary>
        /// Sends the PauseContinue command with an empty JSON object. True means only that the
        /// request succeeded; the method does not track whether recording is now paused or running.
        /// </summary>
        async Task<bool> ToggleRecording(CancellationToken cancellationToken)
        {
            try
            {
                WebRequestResponse response = await Put("/Remote/Commands/PauseContinue", "{}", cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ToggleRecording PUT PauseContinue command error: " + response.Error);
                    return false;
                }
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                LogException(ex, "ToggleRecording");
                return false;
            }
        }

        /// <summary>
        /// The Reset command carries confirmBody as its body. Like the other commands, success is
        /// judged only by the web request result.
        /// </summary>
        async Task<bool> ResetRecording(CancellationToken cancellationToken)
        {
            try
            {
                WebRequestResponse response = await Put("/Remote/Commands/Reset", confirmBody, cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ResetRecording PUT PauseContinue command error: " + response.Error);
                    return false;
                }
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                LogException(ex, "ResetRecording");
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the reset fails while no cancellation was requested. A cancelled
        /// or interrupted reset still counts as cleaned up, so shutdown paths can proceed.
        /// </summary>
        public async Task<bool> CleanUpRecording(CancellationToken cancellationToken)
        {
            try
            {
                // ResetRecording already catches its own exceptions. This test is what turns a
                // failure during cancellation into true.
                if (!await ResetRecording(cancellationToken) && !cancellationToken.IsCancellationRequested) return false;
            }
            catch (TaskCanceledException) {} // Allow cleanup to continue
            catch (OperationCanceledException) {} // Allow cleanup to continue
            catch (Exception ex)
            {
                LogException(ex, "CleanUpRecording");
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Returns the level between the closes frequencies at the specified bandwidth in SPL. Blocks for specified duration to get readings off SLM.
        /// </summary>
        public async Task<double> GetNarrowBandLevelSPL(double lowerFrequency, double upperFrequency, double duration, CancellationToken cancellationToken)
        {
            try
            { 
                // The geometric mean is the centre of the range on a log scale. Example: 707 Hz
                // and 1414 Hz give about 999.85 Hz, which then matches the band nearest 1000 Hz.
                double centerFrequency = Math.Sqrt(lowerFrequency * upperFrequency);
                // Only this single band is read; bands elsewhere in the range are not summed or
                // included.
                int index = GetIndexOfBestFit(centerFrequency);
                List<double> lastMeasurements = new List<double>();

                double totalWaitTime = 0;
                while (totalWaitTime < duration)
                {
                    // This delay is tied to the token, so cancelling throws here and the method
                    // returns NaN.
                    await Task.Delay(1000, cancellationToken);

                    Task<int[]> slmDataTask = GetIntArrayData("CPBLACZF(100ms)", cancellationToken);
                
                    totalWaitTime += 1;
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {                        

                        int[] responseValues = slmDataTask.Result;
                        if (responseValues.Length > 0)
                        {
                            // Same scaling as the tone reading: hundredths of a dB divided by 100.
                            double dB2uSecMeasurement = responseValues[index] / 100.0;
                            lastMeasurements.Add(dB2uSecMeasurement);
                        }
                    }
                }

                // NaN means no poll produced a reading, the duration allowed no poll, or the call
                // was cancelled or failed.
                if (lastMeasurements.Count == 0) return double.NaN;
                double avg = lastMeasurements.Average();
                Log($"NarrowBand {lowerFrequency} Hz to {upperFrequency} Hz: {avg}dB SPL");
                return avg;
            }
            catch (TaskCanceledException) { return double.NaN; }
            catch (OperationCanceledException) { return double.NaN; }
            catch (Exception ex)
            {
                LogException(ex, $"GetNarrowBandLevel {lowerFrequency} Hz to {upperFrequency} Hz {duration}s");
                return double.NaN;
            }
        }

        /// <summary>
        ///     Returns the level the entire frequency spectrum of the SLM. Blocks for specified duration to get readings off SLM.
        /// </summary>
        public async Task<double> GetBroadBandLevelSPL(double duration, CancellationToken cancellationToken)
        {
            try
            {
                List<double> lastMeasurements = new List<double>();
                double totalWaitTime = 0;
                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);

                    Task<int> slmDataTask = GetIntData("LACF(100ms)", cancellationToken);
                
                    totalWaitTime += 1;
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {                        

                        int responseValue = slmDataTask.Result;
                        // int.MaxValue is GetIntData's failure result, so such polls add no
                        // reading.
                        if (responseValue != int.MaxValue)
                        {
                            // For example, a raw 970 becomes 9.7.
                            double dB2uSecMeasurement = responseValue / 100.0;
                            lastMeasurements.Add(dB2uSecMeasurement);
                        }
                    }
                }

                if (lastMeasurements.Count == 0) return double.NaN;
                double avg = lastMeasurements.Average();
                Log($"BroadBand: {avg}dB SPL");
                return avg;
            }
            catch (TaskCanceledException) { return double.NaN; }
            catch (OperationCanceledException) { return double.NaN; }
            catch (Exception ex)
            {
                LogException(ex, $"GetBroadBandLevel {duration} s");
                return double.NaN;
            }
        }

        /// <summary>
        /// Unlike the read helpers, this lets exceptions through after logging their message, so
        /// Connect and the command methods see them in their own catches.
        /// </summary>
        async Task<WebRequestResponse> Put(string endpoint, string body, CancellationToken cancellationToken)
        {
            string url = "http://" + ipAddress + endpoint;
            if (exhaustiveLogging) LogDebug($"PUT '{url}' '{body}'");
            try { return await Rest.PutRequestAsync(url, headers, body, 0, cancellationToken); }
            catch (Exception ex) { LogError(ex.Message); throw; }
        }

        /// <summary>
        /// Adapts the callback-based Rest.PostRequest to a task through a TaskCompletionSource. The
        /// token is not passed to the request itself, so cancelling only abandons the wait. If the
        /// callback never runs and no cancellation comes, the returned task never completes.
        /// </summary>
        Task<WebRequestResponseWithHandler> Post(string endpoint, string body, string contentType, CancellationToken cancellationToken)
        {
            TaskCompletionSource<WebRequestResponseWithHandler> webRequestCompleted = new TaskCompletionSource<WebRequestResponseWithHandler>();

            string url = "http://" + ipAddress + endpoint;
            if (exhaustiveLogging) LogDebug($"POST '{url}' '{body}'");
            Rest.PostRequest(url, headers, body, contentType, (WebRequestResponseWithHandler wrr) =>
            {
                webRequestCompleted.SetResult(wrr);
            }, 0);
            
            // The continuation carries the token, so a cancelled token makes the returned task
            // cancelled, and awaiting it throws TaskCanceledException. Otherwise GetResult passes
            // the response through unchanged.
            return webRequestCompleted.Task.ContinueWith((completedTask) => completedTask.GetAwaiter().GetResult(), cancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// File-only tracing. Nothing reaches the Unity console, and nothing is written at all
        /// unless exhaustiveLogging is set.
        /// </summary>
        void LogDebug(string line)
        {
            if (!exhaustiveLogging) return;
            // Newlines inside the entry are indented four spaces, so a multi-line message stays
            // grouped under one timestamp.
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// Always writes to the Unity console with an "SLM: " prefix. It copies the line to the
        /// file log only when exhaustiveLogging is set.
        /// </summary>
        void Log(string line)
        {
            Debug.Log($"SLM: {line}");
            if (!exhaustiveLogging) return;
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        void LogWarning(string line)
        {
            Debug.LogWarning($"SLM: {line}");
            if (!exhaustiveLogging) return;
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        void LogError(string line)
        {
            Debug.LogError($"SLM: {line}");
            if (!exhaustiveLogging) return;
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// The console gets the whole exception as a warning. The file log gets a timestamped
        /// header followed by indented Message, Source and Trace sections, and a section is skipped
        /// when that part is empty.
        /// </summary>
        void LogException(Exception ex, string context)
        {
            Debug.LogWarning($"SLM Exception caught for context {context}: {ex}");
            if (!exhaustiveLogging) return;
            var lines = new List<string> { $"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] Exception caught for context: {context}" };
            if (!string.IsNullOrEmpty(ex.Message))
            {
                lines.Add("  Message:");
                lines.Add(IndentString(ex.Message));    
            }
            if (!string.IsNullOrEmpty(ex.Source))
            {
                lines.Add("  Source:");
                lines.Add(IndentString(ex.Source));    
            }
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                lines.Add("  Trace:");
                lines.Add(IndentString(ex.StackTrace));    
            }
            Logger.PushLines(lines.ToArray());
        }

        /// <summary>
        /// Prefixes every line with four spaces. Example: "a\nb" becomes "    a\n    b".
        /// </summary>
        static string IndentString(string input) => $"    {input.Replace("\n", "\n    ")}";
    }
}
