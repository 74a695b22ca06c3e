/*
 * Runs a ProxyOperator by finding its bound method when first invoked. Resolve gets an
 * OperatorBound instance for the stored type name from ProxyFactory, then picks the overload named
 * bindingMethod whose parameter types fit the operator's input and output pins. Invoke fills an
 * argument array from operands by pin position and calls the method with ModelManager set for the
 * call's duration. It then writes the return value and the out or ref slots back into operands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace DravoNia.Modeling
{
	[Serializable]
	public class RemotingProxyOperator : ProxyOperator
	{
		/// <summary>
		/// Orders overloads by parameter count, fewest first, so the shortest fitting overload is
		/// chosen; a null entry counts as zero parameters.
		/// </summary>
		public class methodSorter : IComparer<MethodInfo>
		{
			#region IComparer<MethodInfo> Members

			public int Compare(MethodInfo x, MethodInfo y)
			{
				int xi = x != null ? x.GetParameters().Length : 0;
				int yi = y != null ? y.GetParameters().Length : 0;
				return xi.CompareTo(yi);
			}

			#endregion
		}

		protected OperatorBound ops = null;

		protected MethodInfo minf = null;

	    /// <summary>
	    /// Resolution is cached: once ops and minf are both set, later calls return at once, even
	    /// when given a different manager.
	    /// </summary>
	    protected void Resolve(IModelManager manager)
		{
			if (ops != null && minf != null)
				return;
		    
            ops = ProxyFactory.Get(bindingType, manager) as OperatorBound;
			// An unresolvable binding type leaves minf null, so Invoke reports the method as not resolved.
			if (ops == null) { minf = null; return; }

			MemberInfo[] mems = ops.GetType().FindMembers(
				MemberTypes.Method,
				BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public,
				Type.FilterName, bindingMethod);
			MethodInfo[] sortedMems = new MethodInfo[mems.Length];
			mems.CopyTo(sortedMems, 0);
			Array.Sort(sortedMems, new methodSorter());  

			// Find overload to resolve method binding.
			for (int i = 0; i < sortedMems.Length; i++)
			{
				minf = (MethodInfo) sortedMems[i];
				// An overload with fewer parameters than input pins is rejected. For each pin of
				// degree One, the parameter type must equal the pin type. For other degrees, a
				// parameter with an element type, such as an array, must have the pin type as its
				// element type, and any other parameter type must implement ICollection. Example:
				// a many-degree int pin fits int[] but not int.
				ParameterInfo[] ps = minf.GetParameters();

				// Do fast checks first
				if (ps.Length < inputs.Count)
				{
					minf = null;
					continue;
				}

				// Check to see if the input pins are the same .NET type as the params.
				foreach (OperatorPin pin in inputs)
				{
					ParameterInfo minfp = ps[pin.Position];
					Type ptype = minfp.ParameterType;
					if (pin.Degree == OperatorPinDegree.One)
					{
						if (ptype != pin.Type)
						{
							minf = null;
							break;
						}
					} 
					else if (ptype.HasElementType)
					{
						ptype = ptype.GetElementType();
						if (ptype != pin.Type)
						{
							minf = null;
							break;
						}
					}
					else
					{
						if (ptype.GetInterface("ICollection") == null)
						{
							minf = null;
							break;
						}
					}
				}
				// An overload that fails any check leaves minf null. If no overload fits, minf
				// stays null and Invoke throws "Method not resolved".
				if (minf == null)
					continue;
				foreach (OperatorPin pin in outputs)
				{
					Type ptype = pin.Position == -1 ? minf.ReturnType : ps[pin.Position].ParameterType;
					if (pin.Degree == OperatorPinDegree.One)
					{
						if (ptype != pin.Type)
						{
							minf = null;
							break;
						}
					} 
					else if (ptype.HasElementType)
					{
						ptype = ptype.GetElementType();
						if (ptype != pin.Type)
						{
							minf = null;
							break;
						}
					}
					else
					{
						if (ptype.GetInterface("ICollection") == null)
						{
							minf = null;
							break;
						}
					}
				}

				// Found proper method
				if (minf != null) 
					break;
			}
		}

		public override void Invoke(IDictionary operands, IModelManager manager)
		{
			Resolve(manager);

			if (minf == null)
				throw new ObjectModelException("Method not resolved");

			object[] args = new object[minf.GetParameters().Length];
			foreach (OperatorPin pin in inputs)
				args[pin.Position] = operands[pin];

			// Set only around the call so that the bound method can reach the manager while it
			// runs. Clearing it afterwards also keeps the next assignment from printing the
			// overwrite message.
			ModelManager = manager;
		    
            object ret = minf.Invoke(ops, args);

		    ModelManager = null;

		    // An output at position -1 takes the return value; other outputs read their slot back
		    // from args, where out and ref results land.
		    foreach (OperatorPin pin in outputs)
			{
				if (pin.Position == -1)
					operands[pin] = ret;
				else
					operands[pin] = args[pin.Position];
			}
		}

		/// <summary>
		/// Hides the base static so that callers get RemotingProxyOperator instances without
		/// passing the type themselves.
		/// </summary>
		public static new ProxyOperator ExtractOp(Guid id, Type bindings)
		{
			return ExtractOp(typeof(RemotingProxyOperator), id, bindings);
		}

		public static new ProxyOperator[] ExtractOps(Type bindings)
		{
			return ExtractOps(typeof(RemotingProxyOperator), bindings);
		}
	}
}
