using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace DravoNia.Utility
{
    /// <summary>
    /// A serialization binder to use when fallback type resolution is needed.
    /// </summary>
    /// <example>
    /// The serializer code is:
    /// <code>
    ///   IFormatter formatter = new BinaryFormatter();
    ///   formatter.Binder = new SerializationFallbackBinder();
    ///   formatter.Serialize(destinationStream, this);
    /// </code>
    /// The deserializer code is:
    /// <code>
    ///   IFormatter formatter = new BinaryFormatter();
    ///   formatter.Binder = new SerializationFallbackBinder();
    ///   instance = (X)formatter.Deserialize(sourceStream);
    /// </code>
    /// </example>
    public class SerializationFallbackBinder : SerializationBinder
    {
        /// <summary>
        /// Bind types to their types without name substitutions.
        /// </summary>
        public override Type BindToType(
            string assemblyName, string typeName)
        {
            // FIND TYPE.
            Type type = TypeUtil.FindType(typeName, false);

            // RETURN.
            return type;
        }
    }

    /// <summary>
    /// A fallback binder for the data the program stores inside its image files (annotations,
    /// objects, measurements and subsets, with the tags they carry). It binds the program's own
    /// types and the framework values and collections those hold, and refuses any other type.
    /// </summary>
    public class StoredTypesBinder : SerializationFallbackBinder
    {
        static readonly string[] ProgramNamespaces = { "DravoNia.", "ValbeVio.", "SVCell." };
        static readonly Type[] FrameworkTypes = { typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan),
            typeof(Guid), typeof(Version), typeof(System.Collections.Hashtable), typeof(System.Collections.ArrayList),
            typeof(System.Collections.Generic.List<>), typeof(EventHandler), typeof(System.Drawing.Color),
            typeof(System.Drawing.Point), typeof(System.Drawing.PointF), typeof(System.Drawing.Size),
            typeof(System.Drawing.SizeF), typeof(System.Drawing.Rectangle), typeof(System.Drawing.RectangleF) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false) ?? base.BindToType(assemblyName, typeName);
            if (type == null || !IsStoredType(type))
                throw new SerializationException("Type not allowed in stored data: " + typeName);
            return type;
        }

        /// <summary>
        /// Whether the type is one of the program's own, by its namespace.
        /// </summary>
        public static bool IsProgramType(Type type)
        {
            string ns = type.Namespace + ".";
            return Array.Exists(ProgramNamespaces, p => ns.StartsWith(p, StringComparison.Ordinal));
        }

        static bool IsStoredType(Type type)
        {
            if (type.IsArray)
                return IsStoredType(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsStoredType(type.GetGenericTypeDefinition()) && Array.TrueForAll(type.GetGenericArguments(), IsStoredType);
            // Interfaces are bound only as declared member types; nothing is created from them.
            return type.IsPrimitive || type.IsEnum || type.IsInterface || IsProgramType(type) || Array.IndexOf(FrameworkTypes, type) >= 0;
        }
    }

    /// <summary>
    /// A surrogate that you can use to inspect object serialization contents.
    /// </summary>
    /// <example>
    /// This can be used as follows:
    /// <code>
    ///   ISerializationSurrogate surrogate
    ///     = new InterceptionSurrogate();
    ///   SurrogateSelector selector = new SurrogateSelector();
    ///   selector.AddSurrogate(typeof(Object), default(StreamingContext),
    ///     surrogate);
    ///   IFormatter formatter = new BinaryFormatter();
    ///   formatter.SurrogateSelector = selector;
    /// </code>
    /// </example>
    public class InterceptionSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// Record what GetObjectData was called with.
        /// </summary>
        public void GetObjectData(
            object obj, SerializationInfo info, StreamingContext context)
        {
            // Only logs; the info bag is left empty, so nothing about obj is written to the stream
            // by this surrogate.
            LogMessenger.Default.Note("SERIALIZING {0}", obj);
        }

        /// <summary>
        /// Record what SetObjectData was called with.
        /// </summary>
        public object SetObjectData(
            object obj,
            SerializationInfo info,
            StreamingContext context,
            ISurrogateSelector selector)
        {
            // Returns obj unchanged, so deserialization proceeds with the instance the formatter
            // already built; the info contents are ignored.
            LogMessenger.Default.Note("DESERIALIZING {0}", obj);
            return obj;
        }
    }

    /// <summary>
    /// This class mimics the surrogate interface and passes data
    /// back and forth to a replaceable instance's (de)serialization
    /// methods, in order to allow switching instances for a
    /// deserialized object.  This surrogate should be appropriately
    /// registered with an <see cref="ISurrogateSelector" />.
    /// </summary>
    /// <example>
    /// The code that would be used to create the serialization
    /// machinery would be:
    /// <code>
    ///   formatter.SurrogateSelector =
    ///     ReplacementSurrogate.GetSelector(object);
    /// </code>
    /// </example>
    public class ReplacementSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// Create one with a surrogate target.
        /// </summary>
        public ReplacementSurrogate(IReplaceable target)
        {
            // The same Target instance is returned by every SetObjectData call, so one surrogate
            // serves to populate a single replacement object.
            Target = target;
        }
        /// <summary>
        /// Middle-man for serialization.
        /// </summary>
        public void GetObjectData(
            object obj, SerializationInfo info, StreamingContext context)
        {
            ((IReplaceable)obj).GetObjectData(info, context);
        }

        /// <summary>
        /// The replaceable thing we're dealing with.
        /// </summary>
        public IReplaceable Target;

        /// <summary>
        /// Middle-man for deserialization.
        /// </summary>
        public object SetObjectData(
            object obj,
            SerializationInfo info,
            StreamingContext context,
            ISurrogateSelector selector)
        {
            // The formatter's fresh obj is discarded; the data is loaded into Target and Target
            // becomes the deserialized result.
            Target.SetObjectData(info, context);
            return Target;
        }

        /// <summary>
        /// Make it when GetSelector would be too restrictive.
        /// </summary>
        public static ISurrogateSelector GetSelector(IReplaceable target)
        {
            // Only the exact runtime type of target is registered, so derived or other types pass
            // through without this surrogate.
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(target.GetType(),
                new StreamingContext(StreamingContextStates.All),
                new ReplacementSurrogate(target));
            return selector;
        }
    }

    /// <summary>
    /// Serialization exceptions indicating multiple attempts
    /// at retrying an serialization.
    /// </summary>
    [Serializable(), SuppressMessage(
        "Microsoft.Maintainability", "CA1502", Justification = ""),
        SuppressMessage(
        "Microsoft.Maintainability", "CA1506", Justification = "")]
    public class SerializationRetryException : SerializationException
    {
        #region Fields

        /// <summary>
        /// The default message for this exception.
        /// </summary>
        public static readonly string DefaultMessage =
            "Multiple attempts at object (de)serialization were" +
            " unsuccessful.";

        /// <summary>
        /// Exceptions thrown on each retry, in the order they were made.
        /// </summary>
        protected Exception[] retryExceptions;

        #endregion

        #region Properties

        /// <summary>
        /// Exceptions thrown on each retry, in the order they were made.
        /// </summary>
        public Exception[] RetryExceptions
        {
            get { return retryExceptions; }
            set { retryExceptions = value; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SerializationRetryException" /> class.
        /// </summary>
        public SerializationRetryException()
            : base(DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SerializationRetryException" /> class.
        /// </summary>
        public SerializationRetryException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SerializationRetryException" /> class.
        /// </summary>
        /// <param name="retryExceptions">
        /// Exceptions thrown on each retry, in the order they were made.
        /// </param>
        public SerializationRetryException(
            params Exception[] retryExceptions)
            : this(DefaultMessage, retryExceptions)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SerializationRetryException" /> class.
        /// </summary>
        /// <param name="message">The message to use for this exception.
        /// </param>
        /// <param name="retryExceptions">
        /// Exceptions thrown on each retry, in the order they were made.
        /// </param>
        public SerializationRetryException(string message,
            params Exception[] retryExceptions)
            : base(message)
        {
            // May be null when called with an explicit null array; ToString and GetObjectData both
            // tolerate that.
            this.retryExceptions = retryExceptions;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SerializationRetryException" /> class.
        /// </summary>
        /// <param name="info">Object serialization metadata.</param>
        /// <param name="context">Source of serialization details.</param>
        protected SerializationRetryException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // Mirrors the "RetryExceptions" key written in GetObjectData; renaming one side breaks
            // round-tripping of saved exceptions.
            retryExceptions = TypeUtil.GetNullable(
                "RetryExceptions", info) as Exception[];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serialize the members of this object.
        /// </summary>
        public override void GetObjectData(
            SerializationInfo info, StreamingContext context)
        {
            // Base data goes first so the standard exception fields are present before the retry
            // list is added.
            base.GetObjectData(info, context);
            TypeUtil.AddNullable("RetryExceptions", retryExceptions, info);
        }

        /// <summary>
        /// Represent this exception as string.
        /// </summary>
        public override string ToString()
        {
            // With no retries the output matches a plain exception, with no "Attempt" sections.
            if (retryExceptions == null || retryExceptions.Length == 0)
                return base.ToString();
            System.Text.StringBuilder sb =
                new System.Text.StringBuilder(base.ToString());
            for (int i = 0; i < retryExceptions.Length; i++)
            {
                // Attempts are numbered from 1, e.g. a three-element array prints Attempt 1, 2 and
                // 3 in array order.
                sb.AppendFormat("\n\nAttempt {0}:\n", i + 1);
                sb.Append(PrettyPrinter.Indent(
                    retryExceptions[i].ToString(), 1));
            }
            return sb.ToString();
        }
        #endregion
    }
}
