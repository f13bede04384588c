/*
 * Guards the loading of save data. BindToType resolves each type the stream names and refuses it
 * unless IsAllowed accepts it, and IsAllowed checks array elements and generic arguments
 * recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

/// <summary>
/// セーブデータの読み込みで、セーブデータに入る型 (このゲームのシリアライズ可能な型と、それが使う基本の型とコレクション) だけを通す。
/// それ以外の型が書かれたファイルは壊れたものとして SerializationException を投げる。
/// </summary>
sealed class SaveDataBinder : SerializationBinder {
    /// <summary>
    /// A serialized Dictionary carries its comparer, so the comparer's generic type must bind as
    /// well.
    /// </summary>
    static readonly Type[] allowedGenerics = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(EqualityComparer<>).Assembly.GetType("System.Collections.Generic.GenericEqualityComparer`1") };

    public override Type BindToType(string assemblyName, string typeName) {
        var type = Assembly.Load(assemblyName).GetType(typeName);
        if(type == null || !IsAllowed(type))
            throw new SerializationException("SaveData holds an unexpected type: " + typeName);
        return type;
    }

    static bool IsAllowed(Type type) {
        if(type.IsArray)
            return IsAllowed(type.GetElementType());
        // Every generic argument must pass first. For example, Dictionary<string, List<int>>
        // passes because string, int, List<> and Dictionary<,> all do.
        if(type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsAllowed))
            return false;
        if(type.Assembly == typeof(SaveDataBinder).Assembly)
            return type.IsSerializable;
        if(type.IsGenericType)
            return Array.IndexOf(allowedGenerics, type.GetGenericTypeDefinition()) >= 0;
        return type.IsPrimitive || type == typeof(string) || type == typeof(BitArray) || type == typeof(DateTime);
    }
}
