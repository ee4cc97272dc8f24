/*
 * Carries one key-send event's key string and cursor row and column, set once by the constructor
 * and exposed read-only.
 */
using System;

namespace UiPath.Terminal.Attachmate;

public class UKeysSentEventArgs : EventArgs
{
    private int _column;

    private string _key;

    private int _row;

    public int Column => _column;

    public string Key => _key;

    public int Row => _row;

    public UKeysSentEventArgs(string key, int row, int column)
    {
        _key = key;
        _column = column;
        _row = row;
    }
}
