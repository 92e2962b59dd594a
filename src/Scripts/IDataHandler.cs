/*
 * Contracts for pieces of save data: each goes to a string with Save and back with Load, holders
 * add array or key access, and the reader interfaces return one element by index or key.
 */
using System.Collections.Generic;

/// <summary>
/// 一段存档数据的读写
/// </summary>
public interface IDataHandler
{
    void Load(string str);
    string Save();
}

/// <summary>
/// 数组数据
/// </summary>
public interface IIndexDataHolder : IDataHandler
{
    /// <summary>
    /// The caller picks T on each call, so nothing in the interface ties it to the stored element
    /// type.
    /// </summary>
    T[] GetData<T>();
    int GetLength();
}

public interface IIndexDataReader<T>
{
    T GetData(int index);
}

/// <summary>
/// 键值对数据
/// </summary>
public interface IKeyDataHolder : IDataHandler
{
    Dictionary<TKey, TValue> GetData<TKey, TValue>();
    TValue GetData<TKey, TValue>(TKey key);
    bool Contains<TKey, TValue>(TKey key);
}

public interface IKeyDataReader<TKey, TValue>
{
    TValue GetData(TKey key);
}
