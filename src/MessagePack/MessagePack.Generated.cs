/*
 * Converts nine types to and from MessagePack maps that use string keys, and supplies the matching
 * formatter for each type through one shared resolver instance. GetFormatter<T> reads a per-type
 * static cache. On the first request for a type, the cache asks the helper, which looks the type
 * up in a dictionary and builds the formatter from a switch. Each formatter writes an object as a
 * map of name and value pairs and reads such a map back in any key order, skipping keys it does
 * not know. Nested values, such as lists, arrays and other objects, are handed to
 * options.Resolver, so the options must carry a resolver that can supply those formatters as well.
 */
using System;
using System.Buffers;
using MessagePack;

namespace MessagePack
{
    using System;
    using System.Buffers;
    using MessagePack;

    /// <summary>
    /// Resolver for the nine types listed in the helper's lookup table; callers reach it only
    /// through the static Instance, because the constructor is private.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        GeneratedMessagePackResolver()
        {
        }

        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            // For a type missing from the lookup table the cached field keeps its default, so this
            // returns null rather than throwing.
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// Single shared instance; the resolver itself holds no state, since every cached formatter
        /// lives in the static FormatterCache&lt;T&gt; fields.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        /// <summary>
        /// Each closed generic type FormatterCache&lt;T&gt; has its own static field and static
        /// constructor, so the lookup runs once per T and the runtime guarantees that it runs only
        /// once even under concurrent first calls.
        /// </summary>
        static class FormatterCache<T>
        {
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            static FormatterCache()
            {
                // The helper works with System.Type and returns object, so one non-generic switch
                // can serve every T.
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    // The switch pairs each table type with a formatter for exactly that type, so
                    // this cast succeeds; a mismatched pair would throw here, during type
                    // initialization.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }

        static class GeneratedMessagePackResolverGetFormatterHelper
        {
            /// <summary>
            /// Maps each supported type to a small integer that selects a case in GetFormatter's
            /// switch.
            /// </summary>
            static readonly global::System.Collections.Generic.Dictionary<global::System.Type, int> lookup;

            static GeneratedMessagePackResolverGetFormatterHelper()
            {
                // The capacity of 9 matches the number of entries. Adding a type means adding both
                // an entry here and a case with the same number below. A duplicate typeof key
                // would make the collection initializer throw inside this static constructor,
                // which would break every later use of the helper.
                lookup = new global::System.Collections.Generic.Dictionary<global::System.Type, int>(9)
                {
                    { typeof(global::System.Collections.Generic.List<global::SingleEnvActionFromPython>), 0 },
                    { typeof(global::System.Collections.Generic.List<global::SingleEnvDataToPython>), 1 },
                    { typeof(global::AgentObservationData), 2 },
                    { typeof(global::BatchActionFromPython), 3 },
                    { typeof(global::BatchDataToPython), 4 },
                    { typeof(global::EnvironmentStateData), 5 },
                    { typeof(global::SingleEnvActionFromPython), 6 },
                    { typeof(global::SingleEnvDataToPython), 7 },
                    { typeof(global::TargetObservationData), 8 },
                };
            }

            /// <summary>
            /// Creates a new formatter on each call, but FormatterCache&lt;T&gt; calls this at most
            /// once per type, so each type ends up with one shared formatter instance.
            /// </summary>
            internal static object GetFormatter(global::System.Type t)
            {
                int key;
                // Unknown types return null, which FormatterCache<T> leaves as a null formatter.
                if (!lookup.TryGetValue(t, out key)) return null;

                // For example, typeof(BatchDataToPython) maps to 4 in the table, so case 4 returns
                // a BatchDataToPythonFormatter.
                switch (key)
                {
                    // The two list types use the library's ListFormatter, which serializes each
                    // element through the resolver in the options.
                    case 0: return new global::MessagePack.Formatters.ListFormatter<global::SingleEnvActionFromPython>();
                    case 1: return new global::MessagePack.Formatters.ListFormatter<global::SingleEnvDataToPython>();
                    case 2: return new AgentObservationDataFormatter();
                    case 3: return new BatchActionFromPythonFormatter();
                    case 4: return new BatchDataToPythonFormatter();
                    case 5: return new EnvironmentStateDataFormatter();
                    case 6: return new SingleEnvActionFromPythonFormatter();
                    case 7: return new SingleEnvDataToPythonFormatter();
                    case 8: return new TargetObservationDataFormatter();
                    // Reached only if a table entry has no matching case.
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Writes AgentObservationData as a four-entry map whose values are all List&lt;float&gt;,
        /// and reads it back by matching the key names.
        /// </summary>
        internal sealed class AgentObservationDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::AgentObservationData>
        {
            // Position
            private static global::System.ReadOnlySpan<byte> GetSpan_Position() => new byte[9] { 168, 112, 111, 115, 105, 116, 105, 111, 110 };

            // Rotation
            private static global::System.ReadOnlySpan<byte> GetSpan_Rotation() => new byte[9] { 168, 114, 111, 116, 97, 116, 105, 111, 110 };

            // Velocity
            private static global::System.ReadOnlySpan<byte> GetSpan_Velocity() => new byte[9] { 168, 118, 101, 108, 111, 99, 105, 116, 121 };

            // ForwardVector
            private static global::System.ReadOnlySpan<byte> GetSpan_ForwardVector() => new byte[14] { 173, 102, 111, 114, 119, 97, 114, 100, 86, 101, 99, 116, 111, 114 };

            /// <summary>
            /// Each GetSpan_ helper returns a complete, already-encoded key that WriteRaw copies
            /// unchanged. Deserialize drops its first byte with Slice(1) and compares the rest with
            /// the key bytes it read, so these arrays must stay in step with the property names.
            /// </summary>
            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::AgentObservationData value, global::MessagePack.MessagePackSerializerOptions options)
            {
                // A null object is written as nil, which Deserialize maps back to null through
                // TryReadNil.
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                // The header count must equal the number of key and value pairs written below, or
                // a reader would pair keys and values wrongly for the rest of the stream.
                writer.WriteMapHeader(4);
                writer.WriteRaw(GetSpan_Position());
                // GetFormatterWithVerify throws when the resolver has no formatter for
                // List<float>, so the configured resolver must cover that type.
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.Position, options);
                writer.WriteRaw(GetSpan_Rotation());
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.Rotation, options);
                writer.WriteRaw(GetSpan_Velocity());
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.Velocity, options);
                writer.WriteRaw(GetSpan_ForwardVector());
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.ForwardVector, options);
            }

            /// <summary>
            /// Properties whose keys are absent from the map keep the values set by the
            /// parameterless constructor, and a repeated key overwrites the earlier value.
            /// </summary>
            public global::AgentObservationData Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                // DepthStep raises the reader's nesting depth and throws once it passes the limit
                // set in the security options, which bounds recursion on deeply nested input; the
                // Depth-- before the return undoes it.
                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                // The map length drives the loop, and each pass must use up exactly one key and
                // one value so that the reader stays aligned.
                var length = reader.ReadMapHeader();
                var ____result = new global::AgentObservationData();

                for (int i = 0; i < length; i++)
                {
                    // Reads only the key's raw bytes; the reader is then positioned at the value.
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    // Dispatches on key length first, so that only names of that length are
                    // compared. An unknown length goes to default, whose Skip discards the value
                    // that belongs to the key already read.
                    switch (stringKey.Length)
                    {
                        default:
                            reader.Skip();
                            continue;
                        case 8:
                            // Three of the names share length 8, so the key bytes are reduced by
                            // GetKey to one ulong and each case constant selects one property. A
                            // length-8 key that matches none of them falls to default and has its
                            // value skipped.
                            switch (MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey))
                            {
                                case 7957695015159099250UL:
                                    ____result.Rotation = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                                    continue;
                                case 7957695015293251440UL:
                                    ____result.Position = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                                    continue;
                                case 8751735851679769974UL:
                                    ____result.Velocity = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                                    continue;
                                default:
                                    reader.Skip();
                                    continue;
                            }
                        case 13:
                            // ForwardVector is the only name of length 13; a byte compare against
                            // the stored name without its leading byte decides the match, and any
                            // other key of that length is skipped.
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_ForwardVector().Slice(1)))
                            {
                                reader.Skip();
                                continue;
                            }
                            ____result.ForwardVector = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                            continue;
                    }
                }

                // Restores the depth raised by DepthStep, so that sibling values later in the
                // stream start from the correct level.
                reader.Depth--;
                return ____result;
            }
        }


        /// <summary>
        /// Writes BatchActionFromPython as a one-entry map that holds the list of per-environment
        /// actions.
        /// </summary>
        internal sealed class BatchActionFromPythonFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::BatchActionFromPython>
        {
            // ActionsList
            private static global::System.ReadOnlySpan<byte> GetSpan_ActionsList() => new byte[12] { 171, 97, 99, 116, 105, 111, 110, 115, 76, 105, 115, 116 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::BatchActionFromPython value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(1);
                writer.WriteRaw(GetSpan_ActionsList());
                // The list goes through the resolver, which for this type resolves back to
                // ListFormatter from the lookup table, so each element is written by
                // SingleEnvActionFromPythonFormatter.
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SingleEnvActionFromPython>>().Serialize(ref writer, value.ActionsList, options);
            }

            public global::BatchActionFromPython Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                var ____result = new global::BatchActionFromPython();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    // 11 is the stored span's length of 12 minus its leading byte. The length test
                    // comes first, so the byte compare runs only on keys that could match, and
                    // every other key has its value skipped.
                    if (stringKey.Length != 11 || !global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_ActionsList().Slice(1)))
                    {
                        reader.Skip();
                        continue;
                    }
                    // This is the last statement of the loop body, so no continue is needed; a
                    // second ActionsList key would replace the first list.
                    ____result.ActionsList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SingleEnvActionFromPython>>().Deserialize(ref reader, options);
                }

                reader.Depth--;
                return ____result;
            }
        }

        /// <summary>
        /// Writes BatchDataToPython as a one-entry map that holds the list of per-environment data
        /// entries.
        /// </summary>
        internal sealed class BatchDataToPythonFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::BatchDataToPython>
        {
            // EnvDataList
            private static global::System.ReadOnlySpan<byte> GetSpan_EnvDataList() => new byte[12] { 171, 101, 110, 118, 68, 97, 116, 97, 76, 105, 115, 116 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::BatchDataToPython value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(1);
                writer.WriteRaw(GetSpan_EnvDataList());
                // Elements are written through the resolver, which hands each one to
                // SingleEnvDataToPythonFormatter.
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SingleEnvDataToPython>>().Serialize(ref writer, value.EnvDataList, options);
            }

            public global::BatchDataToPython Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                var ____result = new global::BatchDataToPython();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    // Same length-then-bytes test as BatchActionFromPythonFormatter: 12 bytes
                    // stored, minus the leading one, gives 11.
                    if (stringKey.Length != 11 || !global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_EnvDataList().Slice(1)))
                    {
                        reader.Skip();
                        continue;
                    }
                    // A missing EnvDataList key leaves the property at its constructor default.
                    ____result.EnvDataList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SingleEnvDataToPython>>().Deserialize(ref reader, options);
                }

                reader.Depth--;
                return ____result;
            }
        }

        /// <summary>
        /// Writes EnvironmentStateData as a five-entry map that combines two nested objects, a
        /// float list, a float and an int.
        /// </summary>
        internal sealed class EnvironmentStateDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::EnvironmentStateData>
        {
            // AgentData
            private static global::System.ReadOnlySpan<byte> GetSpan_AgentData() => new byte[10] { 169, 97, 103, 101, 110, 116, 68, 97, 116, 97 };

            // TargetData
            private static global::System.ReadOnlySpan<byte> GetSpan_TargetData() => new byte[11] { 170, 116, 97, 114, 103, 101, 116, 68, 97, 116, 97 };

            // RelativeDirectionToTarget
            private static global::System.ReadOnlySpan<byte> GetSpan_RelativeDirectionToTarget() => new byte[26] { 185, 114, 101, 108, 97, 116, 105, 118, 101, 68, 105, 114, 101, 99, 116, 105, 111, 110, 84, 111, 84, 97, 114, 103, 101, 116 };

            // DistanceToTarget
            private static global::System.ReadOnlySpan<byte> GetSpan_DistanceToTarget() => new byte[17] { 176, 100, 105, 115, 116, 97, 110, 99, 101, 84, 111, 84, 97, 114, 103, 101, 116 };

            // RemainingStepsInEpisode
            private static global::System.ReadOnlySpan<byte> GetSpan_RemainingStepsInEpisode() => new byte[24] { 183, 114, 101, 109, 97, 105, 110, 105, 110, 103, 83, 116, 101, 112, 115, 73, 110, 69, 112, 105, 115, 111, 100, 101 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::EnvironmentStateData value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(5);
                writer.WriteRaw(GetSpan_AgentData());
                // The nested objects are written through the resolver, so their own formatters
                // write them as maps inside this map, or as nil when they are null.
                formatterResolver.GetFormatterWithVerify<global::AgentObservationData>().Serialize(ref writer, value.AgentData, options);
                writer.WriteRaw(GetSpan_TargetData());
                formatterResolver.GetFormatterWithVerify<global::TargetObservationData>().Serialize(ref writer, value.TargetData, options);
                writer.WriteRaw(GetSpan_RelativeDirectionToTarget());
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.RelativeDirectionToTarget, options);
                writer.WriteRaw(GetSpan_DistanceToTarget());
                // Primitive fields are written directly with no formatter lookup: a float here and
                // an int below.
                writer.Write(value.DistanceToTarget);
                writer.WriteRaw(GetSpan_RemainingStepsInEpisode());
                writer.Write(value.RemainingStepsInEpisode);
            }

            public global::EnvironmentStateData Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                // After each read the switch below either matches and continues to the next key,
                // or leaves through break and reaches the shared Skip after the switch.
                var ____result = new global::EnvironmentStateData();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    // Each of the five names has a different length (9, 10, 25, 16, 23), so one
                    // byte compare per case is enough, and the case order does not matter.
                    switch (stringKey.Length)
                    {
                        case 9:
                            // In this switch, break leaves only the switch, not the loop, so a
                            // name that has the right length but the wrong bytes falls through to
                            // the Skip below.
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_AgentData().Slice(1))) break;
                            ____result.AgentData = formatterResolver.GetFormatterWithVerify<global::AgentObservationData>().Deserialize(ref reader, options);
                            continue;
                        case 10:
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_TargetData().Slice(1))) break;
                            ____result.TargetData = formatterResolver.GetFormatterWithVerify<global::TargetObservationData>().Deserialize(ref reader, options);
                            continue;
                        case 25:
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_RelativeDirectionToTarget().Slice(1))) break;
                            ____result.RelativeDirectionToTarget = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                            continue;
                        case 16:
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_DistanceToTarget().Slice(1))) break;
                            // ReadSingle throws if the value is not a number the reader can read
                            // as a float.
                            ____result.DistanceToTarget = reader.ReadSingle();
                            continue;
                        case 23:
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_RemainingStepsInEpisode().Slice(1))) break;
                            // ReadInt32 throws if the stored integer does not fit in an int.
                            ____result.RemainingStepsInEpisode = reader.ReadInt32();
                            continue;
                    }

                    // Reached by keys of unknown length and by mismatched names; it discards the
                    // value so that the next pass starts on a key.
                    reader.Skip();
                }

                reader.Depth--;
                return ____result;
            }
        }


        /// <summary>
        /// Writes SingleEnvActionFromPython as a three-entry map: an int id, a float array and an
        /// optional float.
        /// </summary>
        internal sealed class SingleEnvActionFromPythonFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SingleEnvActionFromPython>
        {
            // EnvId
            private static global::System.ReadOnlySpan<byte> GetSpan_EnvId() => new byte[6] { 165, 101, 110, 118, 73, 100 };

            // Action
            private static global::System.ReadOnlySpan<byte> GetSpan_Action() => new byte[7] { 166, 97, 99, 116, 105, 111, 110 };

            // NextResetProximityFactor
            private static global::System.ReadOnlySpan<byte> GetSpan_NextResetProximityFactor() => new byte[25] { 184, 110, 101, 120, 116, 82, 101, 115, 101, 116, 80, 114, 111, 120, 105, 109, 105, 116, 121, 70, 97, 99, 116, 111, 114 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::SingleEnvActionFromPython value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(3);
                writer.WriteRaw(GetSpan_EnvId());
                writer.Write(value.EnvId);
                writer.WriteRaw(GetSpan_Action());
                formatterResolver.GetFormatterWithVerify<float[]>().Serialize(ref writer, value.Action, options);
                writer.WriteRaw(GetSpan_NextResetProximityFactor());
                // A null NextResetProximityFactor goes through the Nullable<float> formatter, so
                // the value is written as nil and read back as null.
                formatterResolver.GetFormatterWithVerify<global::System.Nullable<float>>().Serialize(ref writer, value.NextResetProximityFactor, options);
            }

            public global::SingleEnvActionFromPython Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                var ____result = new global::SingleEnvActionFromPython();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    switch (stringKey.Length)
                    {
                        case 5:
                            // The length-5 and length-6 names are each checked by comparing
                            // GetKey's result with one constant; a differing result breaks to the
                            // Skip below.
                            if (MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) != 430729227877UL) break;
                            ____result.EnvId = reader.ReadInt32();
                            continue;
                        case 6:
                            if (MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) != 121424789660513UL) break;
                            // The float array comes from the resolver's float[] formatter; a nil
                            // value there can give a null array.
                            ____result.Action = formatterResolver.GetFormatterWithVerify<float[]>().Deserialize(ref reader, options);
                            continue;
                        case 24:
                            // The 24-byte name is checked by a byte compare against the stored
                            // span without its leading byte.
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_NextResetProximityFactor().Slice(1))) break;
                            ____result.NextResetProximityFactor = formatterResolver.GetFormatterWithVerify<global::System.Nullable<float>>().Deserialize(ref reader, options);
                            continue;
                    }

                    // The shared skip for unknown or mismatched keys, which keeps the reader
                    // aligned on the next key.
                    reader.Skip();
                }

                reader.Depth--;
                return ____result;
            }
        }

        /// <summary>
        /// Writes SingleEnvDataToPython as a four-entry map: an int id, a nested
        /// EnvironmentStateData, a float and a bool.
        /// </summary>
        internal sealed class SingleEnvDataToPythonFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SingleEnvDataToPython>
        {
            // EnvId
            private static global::System.ReadOnlySpan<byte> GetSpan_EnvId() => new byte[6] { 165, 101, 110, 118, 73, 100 };

            // Observation
            private static global::System.ReadOnlySpan<byte> GetSpan_Observation() => new byte[12] { 171, 111, 98, 115, 101, 114, 118, 97, 116, 105, 111, 110 };

            // Reward
            private static global::System.ReadOnlySpan<byte> GetSpan_Reward() => new byte[7] { 166, 114, 101, 119, 97, 114, 100 };

            // IsDone
            private static global::System.ReadOnlySpan<byte> GetSpan_IsDone() => new byte[7] { 166, 105, 115, 68, 111, 110, 101 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::SingleEnvDataToPython value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(4);
                writer.WriteRaw(GetSpan_EnvId());
                writer.Write(value.EnvId);
                writer.WriteRaw(GetSpan_Observation());
                // The Observation object nests one level deeper through
                // EnvironmentStateDataFormatter, which in turn nests the agent and target objects,
                // and each level is counted against the depth limit.
                formatterResolver.GetFormatterWithVerify<global::EnvironmentStateData>().Serialize(ref writer, value.Observation, options);
                writer.WriteRaw(GetSpan_Reward());
                writer.Write(value.Reward);
                writer.WriteRaw(GetSpan_IsDone());
                writer.Write(value.IsDone);
            }

            public global::SingleEnvDataToPython Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                var ____result = new global::SingleEnvDataToPython();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    switch (stringKey.Length)
                    {
                        case 5:
                            // This EnvId check uses the same constant as in
                            // SingleEnvActionFromPythonFormatter, since both formatters match the
                            // same key name.
                            if (MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) != 430729227877UL) break;
                            ____result.EnvId = reader.ReadInt32();
                            continue;
                        case 11:
                            if (!global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_Observation().Slice(1))) break;
                            ____result.Observation = formatterResolver.GetFormatterWithVerify<global::EnvironmentStateData>().Deserialize(ref reader, options);
                            continue;
                        case 6:
                            // Reward and IsDone share length 6, so GetKey runs once and its result
                            // is tested against two constants.
                            var key = MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey);
                            if (key == 110442424264050UL)
                            {
                                ____result.Reward = reader.ReadSingle();
                                continue;
                            }
                            if (key == 111524987564905UL)
                            {
                                // ReadBoolean throws if the value is not a boolean.
                                ____result.IsDone = reader.ReadBoolean();
                                continue;
                            }
                            // A length-6 key that matches neither constant breaks to the Skip
                            // below.
                            break;
                    }

                    reader.Skip();
                }

                reader.Depth--;
                return ____result;
            }
        }


        /// <summary>
        /// Writes TargetObservationData as a one-entry map that holds a float list.
        /// </summary>
        internal sealed class TargetObservationDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::TargetObservationData>
        {
            // Position
            private static global::System.ReadOnlySpan<byte> GetSpan_Position() => new byte[9] { 168, 112, 111, 115, 105, 116, 105, 111, 110 };

            public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::TargetObservationData value, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNil();
                    return;
                }

                var formatterResolver = options.Resolver;
                writer.WriteMapHeader(1);
                writer.WriteRaw(GetSpan_Position());
                formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.Position, options);
            }

            public global::TargetObservationData Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                if (reader.TryReadNil())
                {
                    return null;
                }

                options.Security.DepthStep(ref reader);
                var formatterResolver = options.Resolver;
                var length = reader.ReadMapHeader();
                var ____result = new global::TargetObservationData();

                for (int i = 0; i < length; i++)
                {
                    var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                    // The constant is the same one AgentObservationDataFormatter uses for its
                    // Position key. The length test runs before GetKey, so only length-8 keys are
                    // reduced, and every other key has its value skipped.
                    if (stringKey.Length != 8 || MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) != 7957695015293251440UL)
                    {
                        reader.Skip();
                        continue;
                    }
                    ____result.Position = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                }

                // Balances the DepthStep above, so the caller's nesting level is restored before
                // it reads its next value.
                reader.Depth--;
                return ____result;
            }
        }
    }
}
