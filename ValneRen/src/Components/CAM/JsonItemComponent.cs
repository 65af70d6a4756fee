/*
 * Reads one value out of a JSON text by a slash-separated path and outputs it as text.
 * SolveInstance rejects empty inputs, then hands both strings to GetValueByPath. Any failure there
 * is shown as an error on the component, and nothing is output.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using System;

namespace ValneRen.Components.CAM
{
    public class JsonItemComponent : GH_Component
    {
        public JsonItemComponent() : base("JsonItem", "JsonItem", "", "TalvidorTools", "Json") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Path", "Path", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Value", "Value", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string json = "";
            string path = "";
            DA.GetData("Json", ref json);
            DA.GetData("Path", ref path);
            // Both inputs are checked before parsing, so an empty Json or Path gives its own
            // message rather than a parse error.
            if (string.IsNullOrEmpty(json))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Json is null or empty");
                return;
            }
            if (string.IsNullOrEmpty(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Path is null or empty");
                return;
            }

            try
            {
                var value = GetValueByPath(json, path);
                DA.SetData("Value", value);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("8E4764B1-D07D-4731-A9F5-9BEFB06E1256");

        /// <summary>
        /// Walks the parsed object one path segment at a time, each step replacing the current
        /// token with its child. For "a/b[1]/c", "a" is looked up by name, then "b[1]" takes the
        /// array "b" and its element at index 1, then "c" is read from that element.
        /// </summary>
        public static string GetValueByPath(string json, string path)
        {
            try
            {
                // JObject.Parse accepts only a JSON object at the root, so a top-level array fails
                // here.
                var jObject = JObject.Parse(json);
                var keys = path.Split('/');
                var token = (JToken)jObject;

                foreach (var key in keys)
                {
                    // A segment ending in "]" is read as name[index]: for "items[2]", arrayKey is
                    // "items" and index is 2.
                    if (key.EndsWith("]"))
                    {
                        var arrayKey = key.Substring(0, key.IndexOf('['));
                        var index = int.Parse(key.Substring(key.IndexOf('[') + 1, key.IndexOf(']') - key.IndexOf('[') - 1));

                        // The index is used only when the named child is a JArray, and a missing
                        // name or a non-array value raises this error.
                        if (token[arrayKey] is JArray jArray)
                        {
                            token = jArray[index];
                        }
                        else
                        {
                            throw new Exception("Array not found or index out of range");
                        }
                    }
                    else
                    {
                        token = token[key];
                    }

                    // A name lookup that finds nothing yields null, so a missing key stops the
                    // walk here.
                    if (token == null)
                    {
                        throw new Exception("Element not found");
                    }
                }

                // The final token can be a plain value, an object or an array, and it is returned
                // as its string form.
                return token.ToString();
            }
            catch (Exception ex)
            {
                // Every failure, including those thrown above, is rethrown with this prefix, so
                // callers see a single exception type.
                throw new Exception("Error in GetValueByPath: " + ex.Message);
            }
        }
    }
}
