#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    /// <summary>
    /// This class represents a User FID base.
    /// </summary>
    public class UserFIDBase
    {
        /// <summary>
        /// Gets or sets the name of the UserFIDBase
        /// This is the name of the user function.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the category of the UserFIDBase
        /// This is the category of the user function.
        /// </summary>
        public string category { get; set; }

        /// <summary>
        /// Gets or sets the specified FID function type.
        /// </summary>
        public PluginInterface_m.UserFIDFunctionType functionType { get; set; }

        /// <summary>
        /// This is the list of user FID parameters.
        /// </summary>
        public List<UserFIDParam> paramList = new List<UserFIDParam>();
    }

    /// <summary>
    /// This class represents a User FID parameter.
    /// </summary>    
    [JsonObject]
    public class UserFIDParam
    {
        /// <summary>
        /// Gets or sets the name of the user FID parameter.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the displayname of the user FID parameter.
        /// </summary>
        public string displayname { get; set; }

        /// <summary>
        /// Gets or sets the parameter type of the user FID parameter.
        /// </summary>
        public UserFIDType paramType { get; set; }
        
        /// <summary>
        /// Gets or sets the minimum range of user FID parameter.
        /// </summary>
        public double rangeMin { get; set; }

        /// <summary>
        /// Gets or sets the maximum range of user FID parameter.
        /// </summary>
        public double rangeMax { get; set; }
        
        /// <summary>
        /// This is the list of enum types in user FID parameter.
        /// </summary>
        // Special properties for Enum.
        public List<string> enumTypes = new List<string>();

        /// <summary>
        /// Gets or sets the boolean flag to identify whether the parameter is required or not.
        /// This boolean flag is used to identify whether the parameters in the user FID parameter list is created or not.
        /// </summary>
        public bool requiredParam { get; set; }

        /// <summary>
        /// Gets or sets the boolean flag to identify the readOnly parameter.
        /// </summary>
        public bool readOnly { get; set; }

        /// <summary>
        /// This is the boolean flag to identify whether the user FID param is input or output.
        /// </summary>
        /// True : The user FID param is input.
        /// False : The user FID param is output.
        public bool isInput = true;

        /// <summary>
        /// Initializes an instance of the <see cref="UserFIDParam"/> class.
        /// </summary>
        public UserFIDParam() { }
        
        /// <summary>
        /// Initializes an instance of the <see cref="UserFIDParam"/> class.
        /// </summary>
        /// <param name="inputName">The input name is the string type object.</param>
        /// <param name="inputType">The input type is the UserFIDType enumeration.</param>
        /// <param name="inputRequiredParam">The inputRequiredParam is the boolean flag.</param>
        /// <param name="input">The input poarm is the boolean flag used to identify the user FID parameter is input or output.</param>
        public UserFIDParam(string inputName, UserFIDType inputType, bool inputRequiredParam, bool input)
        {
            name = inputName;
            paramType = inputType;
            requiredParam = inputRequiredParam;
            isInput = input;

            // default.
            rangeMin = Double.MinValue;
            rangeMax = Double.MaxValue;
        }

        /// <summary>
        /// This method is used to clone a User FID param.
        /// </summary>
        /// <returns>The cloned User FID parameter.</returns>
        public UserFIDParam Clone()
        {
            UserFIDParam clone = new UserFIDParam();
            clone.name = name;
            clone.displayname = displayname;
            clone.paramType = paramType;
            clone.isInput = isInput;
            clone.rangeMin = rangeMin;
            clone.rangeMax = rangeMax;
            clone.requiredParam = requiredParam;
            clone.readOnly = readOnly;

            // enumTypes can be null after deserialisation. In that case the clone keeps its own
            // new empty list.
            if (enumTypes == null)
                return clone;
            foreach (string enumType in enumTypes)
            {
                clone.enumTypes.Add(enumType);
            }
            return clone;
        }
    }
}
