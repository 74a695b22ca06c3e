/*
 * Describes an operation invoked on a dictionary of operands, carrying descriptive metadata,
 * behaviour flags and lists of input and output pins.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace DravoNia.Modeling
{
    public interface IOperator
    {
        SessionInfo Origin { get; set; }
        Guid ID { get; set; }
        string Name { get; set; }
        string SubName { get; set; }
        string Description { get; set; }
        bool Ignore { get; set; }
        string Group { get; set; }
        string GroupDescription { get; set; }
        string Category{ get; set; }
        string CategoryDescription { get; set; }
        string HelpLink { get; }
        bool Complete { get; set; }
        bool Deterministic { get; set; }
        string IterateDims { get; set; }
        bool SupportOnly { get; set; }
        bool UserDefined { get; set; }
        bool ClearCache { get; set; }
        bool NoInPlace { get; set; }
        IList Inputs { get; set; }
        IList Outputs { get; set; }
        IDictionary Tags { get; }

        /// <summary>
        /// Fetch one pin by its position within Inputs or Outputs.
        /// </summary>
        OperatorPin GetInput(int pos);
        OperatorPin GetOutput(int pos);
        void Invoke(IDictionary operands);
        /// <summary>
        /// This overload also passes the IModelManager to run against; IModelManager.Invoke takes
        /// the same operator and operands dictionary.
        /// </summary>
        void Invoke(IDictionary operands, IModelManager manager);
    }
}
