// Stand-in for the game: saving and loading an object graph through a byte stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Core.Prototypes;

namespace Mafi.Serialization
{
    /// <summary>
    /// Writes each class object once and refers to it after that. The fields of a started object
    /// are written by its enqueued data action when <see cref="Finish"/> runs the queue.
    /// </summary>
    public class BlobWriter
    {
        internal const int NULL_REF = -1;
        internal const int NEW_OBJECT = -2;
        internal const string PROTO_TAG = "proto";
        private readonly BinaryWriter m_writer;
        private readonly Dictionary<object, int> m_written = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private readonly Queue<(object, Action<object, BlobWriter>)> m_dataQueue = new Queue<(object, Action<object, BlobWriter>)>();

        public BlobWriter(Stream stream) { m_writer = new BinaryWriter(stream); }

        public void WriteInt(int value) => m_writer.Write(value);
        public void WriteString(string value) => m_writer.Write(value);

        public bool TryStartClassSerialization<T>(T value) where T : class
        {
            if (value == null)
            {
                m_writer.Write(NULL_REF);
                return false;
            }
            if (m_written.TryGetValue(value, out int index))
            {
                m_writer.Write(index);
                return false;
            }
            m_written.Add(value, m_written.Count);
            m_writer.Write(NEW_OBJECT);
            return true;
        }

        public void EnqueueDataSerialization(object value, Action<object, BlobWriter> dataAction) => m_dataQueue.Enqueue((value, dataAction));

        /// <summary>A proto is written by its id; any other value goes through its type's static Serialize.</summary>
        public void WriteGeneric<T>(T value)
        {
            if (value is Proto proto)
            {
                WriteString(PROTO_TAG);
                WriteString(proto.Id.Value);
                return;
            }
            Type type = value.GetType();
            WriteString(type.AssemblyQualifiedName);
            type.GetMethod("Serialize", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { value, this });
        }

        public void Finish()
        {
            while (m_dataQueue.TryDequeue(out var entry))
            {
                entry.Item2(entry.Item1, this);
            }
            m_writer.Flush();
        }
    }

    /// <summary>Reads what <see cref="BlobWriter"/> wrote, in the same order.</summary>
    public class BlobReader
    {
        private readonly BinaryReader m_reader;
        private readonly ProtosDb m_protosDb;
        private readonly Lyst<object> m_read = new Lyst<object>();
        private readonly Queue<(object, Action<object, BlobReader>)> m_dataQueue = new Queue<(object, Action<object, BlobReader>)>();

        public BlobReader(Stream stream, ProtosDb protosDb)
        {
            m_reader = new BinaryReader(stream);
            m_protosDb = protosDb;
        }

        public int ReadInt() => m_reader.ReadInt32();
        public string ReadString() => m_reader.ReadString();

        public bool TryStartClassDeserialization<T>(out T result, Func<BlobReader, Type, T> customFactory = null, Type specificType = null, bool unused4 = false) where T : class
        {
            int marker = ReadInt();
            if (marker != BlobWriter.NEW_OBJECT)
            {
                result = marker == BlobWriter.NULL_REF ? null : (T)m_read[marker];
                return false;
            }
            Type type = specificType ?? typeof(T);
            result = customFactory?.Invoke(this, type) ?? (T)RuntimeHelpers.GetUninitializedObject(type);
            m_read.Add(result);
            return true;
        }

        public void EnqueueDataDeserialization(object value, Action<object, BlobReader> dataAction, object unused3) => m_dataQueue.Enqueue((value, dataAction));

        public T ReadGenericAs<T>()
        {
            string tag = ReadString();
            if (tag == BlobWriter.PROTO_TAG)
            {
                return (T)(object)m_protosDb.GetOrThrow<Proto>(new Proto.ID(ReadString()));
            }
            MethodInfo deserialize = Type.GetType(tag, throwOnError: true).GetMethod("Deserialize", BindingFlags.Public | BindingFlags.Static);
            return (T)deserialize.Invoke(null, new object[] { this });
        }

        /// <summary>Sets a field by name, readonly ones too.</summary>
        public void SetField<T>(T obj, string fieldName, object value)
        {
            FieldInfo field = typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(typeof(T).Name, fieldName);
            field.SetValue(obj, value);
        }

        public void Finish()
        {
            while (m_dataQueue.TryDequeue(out var entry))
            {
                entry.Item2(entry.Item1, this);
            }
        }
    }
}
