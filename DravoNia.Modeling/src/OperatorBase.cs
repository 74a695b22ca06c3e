using System;
using System.Collections;
using System.Text;

namespace DravoNia.Modeling
{
	/// <summary>
	/// Implements common methods of <c>IOperator</c>.
	/// </summary>
	[Serializable]
	public abstract class OperatorBase : IOperator
	{
		/// <summary>
		/// What session owns the operator.
		/// </summary>
		protected SessionInfo origin = SessionInfo.Uknown;

		/// <summary>
		/// Unique operator identification number.
		/// </summary>
		protected Guid id = Guid.Empty;

		/// <summary>
		/// Name of the operator.
		/// </summary>
		protected string name = "";
		/// <summary>
		/// Additional descriptive part of the operator name;
		/// </summary>
		protected string subname = "";
		/// <summary>
		/// Description of the function of the operator.
		/// </summary>
		protected string description = "";
		/// <summary>
		/// Filename of icon of the operator.
		/// </summary>
		protected string iconName = "";

		/// <summary>
		/// Group of operator.
		/// </summary>
		protected string group = "";
		/// <summary>
		/// Description of group of operator.
		/// </summary>
		protected string groupDesc = "";
		/// <summary>
		/// Category of operator.
		/// </summary>
		protected string category = "";
		/// <summary>
		/// Description of category of operator.
		/// </summary>
		protected string categoryDesc = "";

		/// <summary>
		/// True if the operator is a complete operator.
		/// False if it is planned, abstract or multi-interface.
		/// </summary>
		protected bool complete = true;

		/// <summary>
		/// Is this operator deterministic? Always produces same output.
		/// </summary>
		protected bool deterministic = true;

		/// <summary>
		/// Are images in the iconic input tuple iterated on seperate domains?
		/// </summary>
		protected string iterateDims;

		/// <summary>
		/// True if the operator has no functionality.
		/// </summary>
		protected bool ignore = false;

		/// <summary>
		/// List of inputs.
		/// </summary>
		protected IList inputs = null;
		/// <summary>
		/// List of outputs.
		/// </summary>
		protected IList outputs = null;
		/// <summary>
		/// Specifies whether the operator must not be run in place.
		/// </summary>
		private bool noInPlace = false;

		/// <summary>
		/// Specifies whether the operator supported only, thus   
		/// cannot have an implementation.
		/// </summary>
		private bool supportOnly = false;

		/// <summary>
		/// User defined operators are non deterministic and can change their
		/// interface thus requiring a forced recompilation of the parent model.
		/// </summary>
		private bool userDefined = false;

		/// <summary>
		/// Link to the help description.
		/// </summary>
		private string helpLink;

		/// <summary>
		/// A collection of metadata labels attached to this operator.
		/// </summary>
		[NonSerialized]
		protected IDictionary tags;

		/// <summary>
		/// Internal use.  Allows the operator to force a complete
		/// clearing of the state its owning pipeline to release any cached data it
		/// may have.
		/// </summary>
		public bool ClearCache { get; set; }

		/// <summary>
		/// The model and resource manager that owns the operator.
		/// </summary>
		[NonSerialized]
		public IModelManager ModelManager = null;

		/// <summary>
		/// Gets/sets the session the operator belongs to.
		/// </summary>
		public SessionInfo Origin { get { return origin; } set { origin = value; } }
		/// <summary>
		/// Gets/sets the id of the operator.
		/// </summary>
		public Guid ID { get { return id; } set { id = value; } }
		/// <summary>
		/// Gets/sets the name of the operator.
		/// </summary>
		public string Name { get { return name; } set { name = value; } }
		/// <summary>
		/// Gets/sets the subname of the operator.
		/// </summary>
		public string SubName { get { return subname; } set { subname = value; } }
		/// <summary>
		/// Gets/sets the description of the operator.
		/// </summary>
		public string Description { get { return description; } set { description = value; } }
		/// <summary>
		/// Gets/sets the icon name of the operator.
		/// </summary>
		public string IconName { get { return iconName; } set { iconName = value; } }

		/// <summary>
		/// Gets/sets if the operator is to be ignored.
		/// </summary>
		public bool Ignore { get { return ignore; } set { ignore = value; } }

		/// <summary>
		/// Gets/sets the group of the operator.
		/// </summary>
		public string Group { get { return group; } set { group = value; } }
		/// <summary>
		/// Gets/sets the description of the group of the operator.
		/// </summary>
		public string GroupDescription { get { return groupDesc; } set { groupDesc = value; } }
		/// <summary>
		/// Gets/sets the category of the operator.
		/// </summary>
		public string Category { get { return category; } set { category = value; } }
		/// <summary>
		/// Gets/sets the description of the category of the operator.
		/// </summary>
		public string CategoryDescription { get { return categoryDesc; } set { categoryDesc = value; } }

		/// <summary>
		/// Is the operator complete, or an abstract operator, placeholder, or multiple 
		/// implementations.
		/// </summary>
		public bool Complete { get { return complete; } set { complete = value; } }

		/// <summary>
		/// Gets/sets the value of the deterministic flag.
		/// </summary>
		public bool Deterministic { get { return deterministic; } set { deterministic = value; } }

		/// <summary>
		/// Gets/sets the value of the iterateDimension property.
		/// </summary>
		public string IterateDims { get { return iterateDims; } set { iterateDims = value; } }

		/// <summary>
		/// Gets/sets whether the operator must not be run in place.
		/// </summary>
		public bool NoInPlace { get { return noInPlace; } set { noInPlace = value; } }

		/// <summary>
		/// Is this operator supported, but will never be implemented? Non productive operator.
		/// </summary>
		public bool SupportOnly { get { return supportOnly; } set { supportOnly = value; } }

		/// <summary>
		/// Is this a user defined custom operator?
		/// </summary>
		public bool UserDefined { get { return userDefined; } set { userDefined = value; } }

		/// <summary>
		/// Gets/sets the input (operands) of the operator.
		/// </summary>
		public IList Inputs { get { return inputs; } set { inputs = value; } }
		/// <summary>
		/// Gets/sets the output (results) of the operator.
		/// </summary>
		public IList Outputs { get { return outputs; } set { outputs = value; } }

		/// <summary>
		/// Gets the collection of metadata labels associated with this operator.
		/// </summary>
		public IDictionary Tags
		{
			// Created on first access because the field is not serialized: after deserialization
			// it is null, so any tags parsed from the attribute are gone and an empty table is
			// returned.
			get
			{
				if (tags == null)
				{
					tags = new Hashtable();
				}

				return tags;
			}
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public OperatorBase()
		{
			// Both lists start empty so the Add methods and ToString can use them without null
			// checks; a setter can still replace them.
			inputs = new ArrayList();
			outputs = new ArrayList();
		}

		/// <summary>
		/// Gets the in/out operand at the specified position. Input is returned if input 
		/// and output operands are at the same position.
		/// </summary>
		protected OperatorPin GetPin(int pos)
		{
			// When both an input and an output sit at this position, the input is returned.
			return GetInput(pos) ?? GetOutput(pos);
		}

		/// <summary>
		/// Gets the input operand at the specified position.
		/// </summary>
		/// <param name="pos">Position in the argument list of the operator.</param>
		/// <returns>The input at the specified position or null if none exists.</returns>
		public OperatorPin GetInput(int pos)
		{
			if (inputs == null)
			{
				return null;
			}

			// Linear scan that returns the first pin whose Position matches. Pins are not kept in
			// position order.
			foreach (OperatorPin input in inputs)
			{
				if (input.Position == pos)
				{
					return input;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the output operand at the specified position.
		/// </summary>
		/// <param name="pos">Position in the argument list of the operator.</param>
		/// <returns>The output at the specified position or null if none exists.</returns>
		public OperatorPin GetOutput(int pos)
		{
			if (outputs == null)
			{
				return null;
			}

			foreach (OperatorPin output in outputs)
			{
				if (output.Position == pos)
				{
					return output;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds a new input to the operator.
		/// </summary>
		/// <param name="name">Name of the operand.</param>
		/// <param name="type">Type of the operand.</param>
		/// <param name="pos">Position in the argument list of the operator.</param>
		public OperatorPin AddInput(string name, Type type, int pos)
		{
			// Op receives the operator id as it is now. If ID is changed later, pins already added
			// keep the old value.
			OperatorPin toAdd = new OperatorPin(OperatorPinTypes.Input, name, type, pos);
			toAdd.Op = this.id;

			OperatorPin existing = GetInput(pos);
			// Adding an equal pin twice is a no-op that returns the pin already stored. Only a
			// different pin at an occupied position throws.
			if (existing != null)
			{
				if (!toAdd.Equals(existing))
				{
					throw new ArgumentException(
						(existing.IsInput ? "Input" : "Output") + " already exists at position " +
						pos + ".");
				}

				return existing;
			}

			// Inputs and outputs have separate position spaces, so an output at the same position
			// does not block this.
			inputs.Add(toAdd);

			return toAdd;
		}

		/// <summary>
		/// Adds a new output to the operator.
		/// </summary>
		/// <param name="name">Name of the operand.</param>
		/// <param name="type">Type of the operand.</param>
		/// <param name="pos">Position in the argument list of the operator.</param>
		public OperatorPin AddOutput(string name, Type type, int pos)
		{
			OperatorPin toAdd = new OperatorPin(OperatorPinTypes.Output, name, type, pos);
			toAdd.Op = this.id;

			// Only outputs are checked, so an input already at this position does not conflict.
			OperatorPin existing = GetOutput(pos);
			if (existing != null)
			{
				if (!toAdd.Equals(existing))
				{
					throw new ArgumentException(
						(existing.IsInput ? "Input" : "Output") + " already exists at position " +
						pos + ".");
				}

				return existing;
			}

			outputs.Add(toAdd);

			return toAdd;
		}

		/// <summary>
		/// Adds a new input and output with the same name, type, and position to the operator.
		/// </summary>
		/// <param name="name">Name of the operand.</param>
		/// <param name="type">Type of the operand.</param>
		/// <param name="pos">Position in the argument list of the operator.</param>
		public OperatorPin AddInputOutput(string name, Type type, int pos)
		{
			OperatorPin toAdd = new OperatorPin(
				OperatorPinTypes.Input | OperatorPinTypes.Output,
				name, type, pos);
			toAdd.Op = this.id;

			// Unlike AddInput and AddOutput, this checks both lists, so any existing input or
			// output at this position blocks the add unless it is equal.
			OperatorPin existing = GetPin(pos);
			if (existing != null)
			{
				if (!toAdd.Equals(existing))
				{
					throw new ArgumentException(
						(existing.IsInput ? "Input" : "Output") + " already exists at position " +
						pos + ".");
				}

				return existing;
			}

			// The same pin object goes into both lists, so changes made through either list show
			// in the other.
			inputs.Add(toAdd);
			outputs.Add(toAdd);

			return toAdd;
		}

		/// <summary>
		/// Invokes the operator on the arguments.
		/// </summary>
		/// <param name="operands">Actual inputs and outputs for execution.</param>
		public virtual void Invoke(IDictionary operands)
		{
			// Uses the ModelManager field. It is not serialized, so after deserialization it is
			// null until it is set again.
			Invoke(operands, this.ModelManager);
		}

		/// <summary>
		/// Invokes the operator on the arguments.
		/// </summary>
		/// <param name="operands">Actual inputs and outputs for execution.</param>
		/// <param name="manager">Model manager to use for resource allocation.</param>
		public abstract void Invoke(IDictionary operands, IModelManager manager);

		/// <summary>
		/// Equality test.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(obj, null))
			{
				return false;
			}

			if (Object.ReferenceEquals(this, obj))
			{
				return true;
			}

			// The runtime types must match exactly, so a subclass never equals its base even with
			// the same ID. Two operators of one type that both still have Guid.Empty compare
			// equal.
			if (this.GetType() != obj.GetType())
			{
				return false;
			}

			return this.ID == ((IOperator)obj).ID;
		}

		/// <summary>
		/// Operator hashcode.
		/// </summary>
		public override int GetHashCode()
		{
			// Based only on ID to stay consistent with Equals. Changing ID while the operator is a
			// key in a hash collection makes it impossible to find.
			return ID.GetHashCode();
		}

		/// <summary>
		/// Operator string display.
		/// </summary>
		public override string ToString()
		{
			// Capacity is a rough guess of 32 characters per pin plus one for the name. For 2
			// inputs and 1 output that is (2 + 1 + 1) * 32 = 128.
			StringBuilder buffer = new StringBuilder((this.inputs.Count + this.outputs.Count + 1) * 32);

			// Example output: "[grp] Add (Image a, Image b) -> (Image r)".
			if (group != "")
			{
				buffer.Append('[').Append(group).Append("] ");
			}

			buffer.Append(name);
			buffer.Append(" (");

			OperatorPin operand;
			int length;
			if (this.inputs.Count > 0)
			{
				operand = (OperatorPin)this.inputs[0];
				length = operand.TypeName.Length - 1;
				// A trailing '&' marks a by-reference type name. It is left out of the display.
				if (operand.TypeName[length] == '&')
				{
					buffer.Append(operand.TypeName, 0, length);
				}
				else
				{
					buffer.Append(operand.TypeName);
				}
				if (operand.Name != "")
				{
					buffer.Append(' ').Append(operand.Name);
				}
			}
			// Starts at 1 because the first input was written above without a leading separator.
			for (int i = 1; i < this.inputs.Count; i++)
			{
				buffer.Append(", ");
				operand = (OperatorPin)this.inputs[i];
				length = operand.TypeName.Length - 1;
				if (operand.TypeName[length] == '&')
				{
					buffer.Append(operand.TypeName, 0, length);
				}
				else
				{
					buffer.Append(operand.TypeName);
				}
				if (operand.Name != "")
				{
					buffer.Append(' ').Append(operand.Name);
				}
			}

			buffer.Append(") -> (");

			if (this.outputs.Count > 0)
			{
				operand = (OperatorPin)this.outputs[0];
				length = operand.TypeName.Length - 1;
				// For a by-reference output, only the name is shown when there is one, e.g.
				// "Double&" named "area" prints as "area". Otherwise the type without '&' is
				// shown.
				if (operand.TypeName[length] == '&')
				{
					if (operand.Name == "")
					{
						buffer.Append(operand.TypeName, 0, length);
					}
					else
					{
						buffer.Append(operand.Name);
					}
				}
				else
				{
					buffer.Append(operand.TypeName);
					if (operand.Name != "")
					{
						buffer.Append(' ').Append(operand.Name);
					}
				}
			}
			// Starts at 1 for the same separator reason as the input loop.
			for (int i = 1; i < this.outputs.Count; i++)
			{
				buffer.Append(", ");
				operand = (OperatorPin)this.outputs[i];
				length = operand.TypeName.Length - 1;
				if (operand.TypeName[length] == '&')
				{
					if (operand.Name == "")
					{
						buffer.Append(operand.TypeName, 0, length);
					}
					else
					{
						buffer.Append(operand.Name);
					}
				}
				else
				{
					buffer.Append(operand.TypeName);
					if (operand.Name != "")
					{
						buffer.Append(' ').Append(operand.Name);
					}
				}
			}
			buffer.Append(')');

			return buffer.ToString();
		}

		/// <summary>
		/// Link to help description.
		/// </summary>
		public virtual string HelpLink { get { return helpLink; } protected set { helpLink = value; } }
	}


	/// <summary>
	/// Operator base that initializes itself from its <c>OperatorAttribute</c>.
	/// </summary>
	[Serializable]
	public abstract class StatelessOperator : OperatorBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public StatelessOperator() : base()
		{
			// initialize from attribute

			object[] attrs = this.GetType().GetCustomAttributes(typeof(OperatorAttribute), false);
			// Only an attribute declared directly on the concrete type counts, because inherit is
			// false. If there is none, the field defaults above are kept.
			if (attrs.Length == 1)
			{
				OperatorAttribute attribute = attrs[0] as OperatorAttribute;

				this.id = attribute.ID;
				this.name = attribute.Name;
				this.description = attribute.Description;

				// Always marked complete, regardless of the attribute.
				this.complete = true;
				this.deterministic = attribute.Deterministic;

				// Check for an optional label of properties or other metadata
				// attached to the attribute
				if (attribute.Tags != null)
				{
					// Attribute tags are parsed with form feed as the separator. This replaces any
					// earlier table. Because the field is not serialized, these tags do not
					// survive serialization.
					tags = DravoNia.Utility.StringUtil.ParsePropsTable(
						attribute.Tags, '\f');
				}
			}
		}
	}
}
