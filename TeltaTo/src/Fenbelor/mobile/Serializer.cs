/*
 * Encodes values into a tagged binary format and decodes them back. Every value starts with a
 * one-byte type tag from the constants below, followed by its payload written by BinaryWriter.
 * Arrays add an element tag, a dimension byte and an Int32 length, and ArrayLists add an Int16
 * count followed by each item encoded in turn. serialize chooses a branch by runtime type and
 * deserialize by tag, and nested values share one stream position, so they are read back in the
 * order written. Objects of unlisted types go to StubSerializer, while serializeStub and
 * deserializeStub carry a type's qualifying public properties under its class name.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

///<summary>
///Class used for serializing objects.
///Always use these methodes for serialize an object instead of using C# serializer
///The Serializer Class includes a number of overloaded static methodes
///All methodes support the types: byte, bool, char, decimal, double, flot, short, int, long, sbiting, ushort, unit, ulong, string, 1-dim type arrays and custom types
///All methodes throw an exception if an array dimension is > 1
///</summary>
namespace Fenbelor.Mobile
{
    public class Serializer
    {
        /// <summary>
        /// Tags are the first byte of each encoded value and also the element tag inside an array;
        /// writer and reader must use the same numbers.
        /// </summary>
        public const byte BYTE = 1;
        public const byte BOOL = 3;
        public const byte CHAR = 4;
        public const byte DECIMAL = 5;
        public const byte DOUBLE = 6;
        public const byte FLOAT = 7;
        public const byte SHORT = 8;
        public const byte USHORT = 9;
        public const byte LONG = 10;
        public const byte ULONG = 11;
        public const byte STRING = 12;
        public const byte USERDEFINED  = 13;
        public const byte ARRAY = 14;
        public const byte DATE = 15;
        public const byte NULL = 16;
        public const byte INT = 17;
        public const byte UINT = 18;
        public const byte EXCEPTION = 19;
        public const byte ARRAY_LIST = 20;
        
        /// <summary>
        /// isSystemType compares a type's full name with each entry and with the entry plus "[]",
        /// so string and int[] properties qualify while DateTime or List properties do not.
        /// </summary>
        private static string[] systemTypes = {
                                                  "System.Boolean", "System.Byte", "System.SByte", 
                                                  "System.Char", "System.Decimal", "System.Double", 
                                                  "System.Single", "System.Int32", "System.UInt32", 
                                                  "System.Int64", "System.UInt64", "System.Int16", "System.UInt16",
                                                  "System.String", "System.Void" 
						};

        private static bool isSystemType(Type t)
        {
            for(int i = 0; i < systemTypes.Length;i++)
               if (t.FullName == systemTypes[i] || t.FullName == systemTypes[i] + "[]")
                     return true;
            return false;
        }

        public static byte[] serialize(object obj)
        {
            // A null is the single byte NULL with no payload.
            if (obj == null)
                return new byte[1] { NULL };

            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            
            // Arrays are tested first, so an int[] goes to serializeArray rather than to a scalar
            // branch.
            if (obj.GetType().IsArray)
            {
                serializeArray(obj, bw);
            }
            else if (obj is Byte)
            {
                bw.Write(BYTE);
                bw.Write((byte)obj);
            }
            else if (obj is Boolean)
            {
                bw.Write(BOOL);
                bw.Write((bool)obj);
            }
            else if (obj is Char)
            {
                bw.Write(CHAR);
                // BinaryWriter writes a char with its UTF-8 encoding, one to three bytes, which
                // ReadChar reads back.
                bw.Write((char)obj);
            }
            else if (obj is Int16)
            {
                bw.Write(SHORT);
                bw.Write((short)obj);
            }
            else if (obj is UInt16)
            {
                bw.Write(USHORT);
                bw.Write((ushort)obj);
            }
            else if (obj is Int32)
            {
                bw.Write(INT);
                bw.Write((int)obj);
            }
            else if (obj is UInt32)
            {
                bw.Write(UINT);
                bw.Write((uint)obj);
            }
            else if (obj is Int64)
            {
                bw.Write(LONG);
                bw.Write((long)obj);
            }
            else if (obj is UInt64)
            {
                bw.Write(ULONG);
                bw.Write((ulong)obj);
            }
            else if (obj is String)
            {
                bw.Write(STRING);
                // BinaryWriter writes a string as a 7-bit-encoded byte length followed by its
                // UTF-8 bytes, which ReadString reverses.
                bw.Write((string)obj);
            }
            else if (obj is float)
            {
                bw.Write(FLOAT);
                bw.Write((float)obj);
            }
            else if (obj is double)
            {
                bw.Write(DOUBLE);
                bw.Write((double)obj);
            }
            else if (obj is decimal)
            {
                // A decimal travels as an 8-byte double under the DECIMAL tag and is rebuilt from
                // that double with Convert.ToDecimal on reading.
                double dotNetValue = Convert.ToDouble((decimal)obj);
                bw.Write(DECIMAL);
                bw.Write(dotNetValue);
            }
            else if (obj is Exception) 
            {
                // Only the message is sent; the reader builds a plain Exception from it, so the
                // original exception type is not carried.
                bw.Write(EXCEPTION);
                bw.Write(((Exception)obj).Message);
            }
            else if (obj is ArrayList)
            {
                ArrayList items = (ArrayList)obj;
                bw.Write(ARRAY_LIST);
                // The count is cast to Int16, so it matches the reader's loop only up to 32767
                // items; each item is then a complete tagged encoding, so lists can nest.
                bw.Write((Int16)items.Count);
                for (int i = 0; i < items.Count; i++)
                    bw.Write(Serializer.serialize(items[i]));
            }
            else
                return StubSerializer.serialize(obj);


            return stream.ToArray();
        }

        /// <summary>
        /// Copies b into a fresh stream at position 0 and decodes exactly one value; any bytes
        /// after it are ignored.
        /// </summary>
        public static object deserialize(byte[] b)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(b, 0, b.Length);
            ms.Seek(0, SeekOrigin.Begin);
            object result = deserialize(ms, null);
            ms.Close();
            return result;
        }

        public static object deserialize(MemoryStream ms)
        {
            return deserialize(ms,null);
        }

        public static object deserialize(MemoryStream ms, Assembly assembly)
        {

            // A new reader is made on each call, but the position lives in ms, so recursive calls
            // for list items continue right after the previous value.
            BinaryReader br = new BinaryReader(ms);
            int dataType = br.ReadByte();
            
            switch (dataType)
            {
                case BYTE:
                    return br.ReadByte();
                case BOOL:
                    return br.ReadBoolean();
                case CHAR:
                    return br.ReadChar();
                case DECIMAL:
                    double dotNetValue = br.ReadDouble();
                    return Convert.ToDecimal(dotNetValue);
                case DOUBLE:
                    return br.ReadDouble();
                case FLOAT:
                    return br.ReadSingle();
                case SHORT:
                    return br.ReadInt16();
                case USHORT:
                    return br.ReadUInt16();
                case LONG:
                    return br.ReadInt64();
                case ULONG:
                    return br.ReadUInt64();
                case STRING:
                    return br.ReadString();
                case NULL:
                    return null;
                case INT:
                    return br.ReadInt32();
                case UINT:
                    return br.ReadUInt32();
                case ARRAY:
                    return deserializeArray(ms,br);
                case EXCEPTION:
                    string errMsg = br.ReadString();
                    return new Exception(errMsg);
                case ARRAY_LIST:
                    // Each item is decoded by a recursive call on the same stream and assembly, in
                    // the order serialize wrote them.
                    Int16 numOfItems = br.ReadInt16();
                    ArrayList result = new ArrayList();
                    for(int i = 0; i < numOfItems; i++)
                        result.Add(Serializer.deserialize(ms, assembly));
                    return result;
                case USERDEFINED:
                    // Reading of a user-defined value continues from the current stream position
                    // with this reader.
                    return StubSerializer.deserialize(ms, br);

                default:
                    // Any tag with no case stops decoding with an exception naming the tag byte.
                    throw new Exception("Unknown type: " + dataType);
            }
        }

        private static void serializeArray(object obj, BinaryWriter stream)
        {
            // Jagged arrays give a dimension above one and are refused before anything is written.
            int dim = getArrayDimension(obj.GetType());
            if (dim > 1)
                throw new Exception("Only single dimension arrays supported");

            // Each branch writes ARRAY, the element tag, the dimension byte (1 here, since larger
            // values were refused), an Int32 length, then the bare elements; an int[] of 3 items
            // takes 1 + 1 + 1 + 4 + 12 = 19 bytes.
            if (obj is byte[])
            {
                stream.Write(ARRAY);
                stream.Write(BYTE);
                stream.Write((byte)dim);
                byte[] array = (byte[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is bool[])
            {
                stream.Write(ARRAY);
                stream.Write(BOOL);
                stream.Write((byte)dim);
                bool[] array = (bool[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is char[])
            {
                stream.Write(ARRAY);
                stream.Write(CHAR);
                stream.Write((byte)dim);
                char[] array = (char[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is Int16[])
            {
                stream.Write(ARRAY);
                stream.Write(SHORT);
                stream.Write((byte)dim);
                Int16[] array = (Int16[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is UInt16[])
            {
                stream.Write(ARRAY);
                stream.Write(USHORT);
                stream.Write((byte)dim);
                UInt16[] array = (UInt16[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is Int32[])
            {
                stream.Write(ARRAY);
                stream.Write(INT);
                stream.Write((byte)dim);
                Int32[] array = (Int32[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is UInt32[])
            {
                stream.Write(ARRAY);
                stream.Write(UINT);
                stream.Write((byte)dim);
                UInt32[] array = (UInt32[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is Int64[])
            {
                stream.Write(ARRAY);
                stream.Write(LONG);
                stream.Write((byte)dim);
                Int64[] array = (Int64[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is UInt64[])
            {
                stream.Write(ARRAY);
                stream.Write(ULONG);
                stream.Write((byte)dim);
                UInt64[] array = (UInt64[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is String[])
            {
                stream.Write(ARRAY);
                stream.Write(STRING);
                stream.Write((byte)dim);
                String[] array = (String[])obj;
                int length = array.Length;

                stream.Write(length);
                // The format has no null element: it goes as an empty string.
                for (int i = 0; i < length; i++)
                    stream.Write(array[i] ?? String.Empty);
            }
            else if (obj is double[])
            {
                stream.Write(ARRAY);
                stream.Write(DOUBLE);
                stream.Write((byte)dim);
                double[] array = (double[])obj;
                int length = array.Length;

                stream.Write(length);
                for (int i = 0; i < length; i++)
                    stream.Write(array[i]);
            }
            else if (obj is decimal[])
            {
                stream.Write(ARRAY);
                stream.Write(DECIMAL);
                stream.Write((byte)dim);
                decimal[] array = (decimal[])obj;
                int length = array.Length;

                stream.Write(length);
                // Each decimal element is written as a double, matching the scalar DECIMAL
                // encoding.
                for (int i = 0; i < array.Length; i++)
                    stream.Write(Convert.ToDouble(array[i]));
            }
            else
                throw new Exception("Unsupported array type: " + obj.GetType().FullName);
        }

        private static object deserializeArray(MemoryStream stream, BinaryReader reader)
        {
            int dataType = reader.ReadByte();
            // The dimension byte is read only to move past it.
            reader.ReadByte(); //Skipping dim. (Only one dim supported so far)

            Int32 length = reader.ReadInt32();
            // Every element encoding takes at least one byte, so a length above the bytes left
            // cannot be valid; with 10 bytes remaining, a length of 11 is refused before any array
            // is allocated.
            if (length < 0 || length > stream.Length - stream.Position)
                throw new Exception("Invalid array length: " + length);

            switch (dataType)
            {
                case BYTE:
                    byte[] bArray = new byte[length];
                    for (int i = 0; i < length; i++)
                        bArray[i] = reader.ReadByte();
                    return bArray;
                case BOOL:
                    bool[] iBArray = new bool[length];
                    for (int i = 0; i < length; i++)
                        iBArray[i] = reader.ReadBoolean();
                    return iBArray;
                case CHAR:
                    char[] cArray = new char[length];
                    for (int i = 0; i < length; i++)
                        cArray[i] = reader.ReadChar();
                    return cArray;
                case DECIMAL:
                    decimal[] dArray = new decimal[length];
                    for (int i = 0; i < length; i++)
                        dArray[i] = Convert.ToDecimal(reader.ReadDouble());
                    return dArray;
                case DOUBLE:
                    double[] doubleArray = new double[length];
                    for (int i = 0; i < length; i++)
                        doubleArray[i] = reader.ReadDouble();
                    return doubleArray;
                case SHORT:
                    Int16[] iInt16Array = new Int16[length];
                    for (int i = 0; i < length; i++)
                        iInt16Array[i] = reader.ReadInt16();
                    return iInt16Array;
                case USHORT:
                    UInt16[] uInt16Array = new UInt16[length];
                    for (int i = 0; i < length; i++)
                        uInt16Array[i] = reader.ReadUInt16();
                    return uInt16Array;
                case LONG:
                    Int64[] iInt64Array = new Int64[length];
                    for (int i = 0; i < length; i++)
                        iInt64Array[i] = reader.ReadInt64();
                    return iInt64Array;
                case ULONG:
                    UInt64[] uInt64Array = new UInt64[length];
                    for (int i = 0; i < length; i++)
                        uInt64Array[i] = reader.ReadUInt64();
                    return uInt64Array;
                case STRING:
                    string[] sArray = new String[length];
                    for (int i = 0; i < length; i++)
                        sArray[i] = reader.ReadString();
                    return sArray;
                // A NULL element tag gives null, after the length has already been read.
                case NULL:
                    return null;
                case INT:
                    int[] iInt32Array = new int[length];
                    for (int i = 0; i < length; i++)
                        iInt32Array[i] = reader.ReadInt32();
                    return iInt32Array;
                case UINT:
                    uint[] uInt32Array = new uint[length];
                    for (int i = 0; i < length; i++)
                        uInt32Array[i] = reader.ReadUInt32();
                    return uInt32Array;
                default:
                    throw new Exception("Unknown type: " + dataType);
            }
        }

        //Encodes custom type - other types must be supported by .NET Comp.Framework
        internal static byte[] serializeStub(object obj)
        {
            // Only public properties whose type passes isSystemType are sent, in the order
            // GetProperties returns them; other properties are skipped with no placeholder.
            Type t = obj.GetType();
            string className = t.FullName;

            List<object> fieldList = new List<object>();
            //Serializing fileds are all public properties
            foreach (PropertyInfo pr in t.GetProperties())
            {
                if (isSystemType(pr.PropertyType))
                {
                    // Calls the property's getter by its get_ name on obj.
                    object val = t.InvokeMember("get_" + pr.Name, BindingFlags.InvokeMethod, null, obj, new object[0]);
                    fieldList.Add(val);
                }
            }
            return serializeStub(className, fieldList.ToArray());
        }

        /// <summary>
        /// Writes USERDEFINED, the class name as a length-prefixed string, then each field as a
        /// full tagged value; no field count is written, so the reader must work out how many
        /// fields to read.
        /// </summary>
        public static byte[] serializeStub(string className, object[] fields)
        {

            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);

            bw.Write(USERDEFINED);
            bw.Write(className);
            for (int i = 0; i < fields.Length; i++)
            {
                byte[] tmp = serialize(fields[i]);
                bw.Write(tmp, 0, tmp.Length);
            }
            byte[] result = stream.ToArray();
            stream.Close();
            return result;
        }

        /// <summary>
        /// Looks up className in assembly and creates it through its parameterless constructor,
        /// then reads one tagged value per qualifying property, walking GetProperties in the same
        /// way as the writer, so both sides stay aligned only while the sender's type and this type
        /// list the same qualifying properties in the same order.
        /// </summary>
        public static object deserializeStub(MemoryStream ms, BinaryReader reader, Assembly assembly)
        {
            string className = reader.ReadString();
            Type t = assembly.GetType(className);
            object t_instance = Activator.CreateInstance(t);

            foreach (PropertyInfo pr in t.GetProperties())
            {
                if (isSystemType(pr.PropertyType))
                {
                    // Each value is decoded from the shared stream, so they are taken in sequence.
                    object val = Serializer.deserialize(ms, null);
                    // A read-only property is sent too; its value is read and dropped.
                    if (pr.CanWrite)
                        t.InvokeMember("set_" + pr.Name, BindingFlags.InvokeMethod, null, t_instance, new object[] { val });
                }
            }
            return t_instance;
        }

        /// <summary>
        /// Counts '[' characters in the type's full name: System.Int32 gives 0, System.Int32[]
        /// gives 1 and System.Int32[][] gives 2.
        /// </summary>
        public static int getArrayDimension(Type type)
        {
            int dimension = 0;

            string typeName = type.FullName;
            int index = typeName.IndexOf('[');
            if (index != -1)
            {
                dimension = 1;
                // Each search starts just after the previous '[' that was found.
                index = typeName.IndexOf('[', index + 1);
                while (index != -1)
                {
                    dimension++;
                    index = typeName.IndexOf('[', index + 1);
                }
            }

            return dimension;
        }

    }
}
