/*
 * Holds a serializable description of an external function: an identifier, a name, a category, a
 * path, a match flag and two maps from a type string to the objects listed under it.
 * Newtonsoft.Json serializes each public property under the name in its JsonProperty attribute, so
 * those names fix the serialized keys. addInput and addOutput both go through one private helper,
 * which groups objects by type and creates each list on first use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValbeVio.SVEnhancement.ExternalFunctions
{
    /**
        ExternalFunction
            - a model used by most of the External Function classes in the external functions editor popout window
    **/

    public class ExternalFunction
    {

        protected Guid id = Guid.Empty;
        protected string name = string.Empty;
        protected string category = string.Empty;
        protected string path = string.Empty;
        protected bool matchInputOutput = true;
        /// <summary>
        /// Starts empty, so addInput works on a newly built instance without Inputs being set
        /// first.
        /// </summary>
        protected Dictionary<string, List<object>> inputs = new Dictionary<string, List<object>>();
        protected Dictionary<string, List<object>> outputs = new Dictionary<string, List<object>>();

        public ExternalFunction()
        {

        }

        /// <summary>
        /// The key GUID fixes how this value is written, and data written under a different key
        /// would not match it.
        /// </summary>
        [JsonProperty(PropertyName="GUID")]
        public Guid ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        [JsonProperty(PropertyName="Name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [JsonProperty(PropertyName="Category")]
        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        [JsonProperty(PropertyName="MatchInputOutput")]
        public bool MatchInputOutput
        {
            get
            {
                return matchInputOutput;
            }
            set
            {
                matchInputOutput = value;
            }
        }

        [JsonProperty(PropertyName="Path")]
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        [JsonProperty(PropertyName="Inputs")]
        public Dictionary<string, List<object>> Inputs
        {
            get
            {
                return inputs;
            }
            set
            {
                inputs = value;
            }
        }

        [JsonProperty(PropertyName="Outputs")]
        public Dictionary<string, List<object>> Outputs
        {
            get
            {
                return outputs;
            }
            set
            {
                outputs = value;
            }
        }

        public void addInput(string type, object obj)
        {
            addToDict(inputs, type, obj);
        }

        public void addOutput(string type, object obj)
        {
            addToDict(outputs, type, obj);
        }

        /// <summary>
        /// Appends obj to the list stored under type. For example, on an empty map, adding under
        /// "int" creates "int" with [obj], and a second add under "int" gives that list two
        /// entries. Duplicate objects are kept.
        /// </summary>
        private void addToDict(Dictionary<string, List<object>> dict, string type, object obj)
        {
            if(dict.ContainsKey(type))
            {
                // A key can be present with a null list, for instance when deserialized JSON holds
                // null for it, so the list is recreated before Add.
                if (dict[type] == null)
                    dict[type] = new List<object>();
                dict[type].Add(obj);
            }
            else
            {
                List<object> list = new List<object>();
                list.Add(obj);
                dict.Add(type, list);
            }
        }

    }
}
