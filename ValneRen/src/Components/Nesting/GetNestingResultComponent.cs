/*
 * Reads the JSON returned by an earlier nesting API call and takes its "path" value. When Get is
 * true, it sends an HTTP GET for nesting/{path} to a base URL read from the NESTING_STORAGE_URL
 * environment variable, with a fixed fallback. The status and the body of that response go to the
 * two outputs. The body is stored in a field, so later solutions that send no request output the
 * last fetched body again, with an empty Status.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;

namespace ValneRen.Components.Nesting
{
    public class GetNestingResultComponent : GH_Component
    {
        /// <summary>
        /// Kept for the component's lifetime and replaced only when a request completes without an
        /// exception.
        /// </summary>
        private string resultContent = "";

        public GetNestingResultComponent() : base("GetNestingResult", "GetNestResult", "Get Nesting Result", "TalvidorTools", "Nesting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("NestingApiResponse", "NResponse", "Response from Nesting Api", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Get", "G", "Get Nesting API", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "S", "Http Status Code", GH_ParamAccess.item);
            pManager.AddTextParameter("NestingResult", "NResult", "Nesting Result", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _Status = "";
            string _Path = "path";
            string _Url = Environment.GetEnvironmentVariable("NESTING_STORAGE_URL") ?? "https://storage.nesting.example";
            string _endPoint = "nesting";
            string _response = "";
            bool _Get = false;

            DA.GetData("NestingApiResponse", ref _response);
            DA.GetData("Get", ref _Get);

            // An empty or missing response ends the solution before any output is set.
            if (string.IsNullOrEmpty(_response))
            {
                return;
            }

            string _guid = "";
            try
            {
                // Parse the JSON string and access the "path" key
                if (JToken.Parse(_response) is JObject jsonObject && jsonObject.TryGetValue(_Path, out JToken _pathValue))
                {
                    // If "path" is missing or the JSON is invalid, _guid stays empty and no request
                    // is made, as with Get false.
                    _guid = _pathValue.ToString();
                }
                else
                {
                    // Handle the case where "path" is not found
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Path not found in the JSON object.");
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions during parsing or property access
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Error parsing or accessing JSON: {ex.Message}");
            }

            // Without both Get true and a non-empty path, no request is sent and the outputs fall
            // back to an empty Status and the stored resultContent.
            if (_Get && _guid != "")
            {
                var _client = new RestClient(_Url);
                var _request = new RestRequest($"{_endPoint}/{_guid}", Method.Get);
                try
                {
                    var _resultResponse = RestClientExtensions.ExecuteGet(_client, _request);
                    // StatusCode.ToString() gives the enum name, such as "OK" or "NotFound", not
                    // the numeric code.
                    _Status = _resultResponse.StatusCode.ToString();
                    resultContent = _resultResponse.Content;
                }
                catch (Exception ex)
                {
                    // After an exception neither output is set for this solution; only the warning
                    // is shown.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                    return;
                }
            }

            DA.SetData("Status", _Status);
            DA.SetData("NestingResult", resultContent);
        }
        public override System.Guid ComponentGuid => new System.Guid("8c5f6da6-c675-4910-be76-a9256a831227");
    }
}
