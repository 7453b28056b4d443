/*
 * Declares tags naming each kind of value a marshal handles, and the contract by which a marshal
 * writes a T to a COctStream and reads it back by reference.
 */
using System;
using System.Collections.Generic;

namespace RENVOTIX
{
    public enum EOctDataType : Int32
    {
        Bool = 0,
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Float,
        Double,
        String,
        IOctData,
        Collection,
        Object,
        KeyValuePair,
        DoubleKeyValue,
        Enum,
    };

    interface IOctMarshal<T>
    {
        EOctDataType DataType { get; }
        void Marshal(COctStream os, T data);
        void Unmarshal(COctStream os, ref T data);
    }
}
