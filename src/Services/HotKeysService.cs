/*
 * Registers system-wide hot keys described by strings such as "Ctrl+Alt+F5" and raises
 * HotKeyPressed with that same string when one is pressed. Register parses the string into
 * modifier flags and a WPF Key, converts the key to a virtual-key code, derives an id and calls
 * RegisterHotKey with no window. It then records the HotKey in _registeredHotKeys. A single
 * ComponentDispatcher.ThreadFilterMessage handler receives the thread's messages and matches each
 * WM_HOTKEY id against that collection. Because no window is given, WM_HOTKEY goes to the
 * registering thread's queue, so Register belongs on the thread whose dispatcher pumps messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Services;

public class HotKeysService
{
    #region Dictionaries
    /// <summary>
    /// Keys Dictionary
    /// </summary>
    public Dictionary<string, int> Keys { get; } = new()
    {
        { "None", 0 },
        { "Backspace", 2 },
        { "Tab", 3 },
        { "Enter", 6 },
        { "Esc", 13 },
        { "Space", 18 },
        { "Page Up", 19 },
        { "Page Down", 20 },
        { "End", 21 },
        { "Home", 22 },
        { "Left", 23 },
        { "Up", 24 },
        { "Right", 25 },
        { "Down", 26 },
        { "Insert", 31 },
        { "Delete", 32 },
        { "0", 34 },
        { "1", 35 },
        { "2", 36 },
        { "3", 37 },
        { "4", 38 },
        { "5", 39 },
        { "6", 40 },
        { "7", 41 },
        { "8", 42 },
        { "9", 43 },
        { "A", 44 },
        { "B", 45 },
        { "C", 46 },
        { "D", 47 },
        { "E", 48 },
        { "F", 49 },
        { "G", 50 },
        { "H", 51 },
        { "I", 52 },
        { "J", 53 },
        { "K", 54 },
        { "L", 55 },
        { "M", 56 },
        { "N", 57 },
        { "O", 58 },
        { "P", 59 },
        { "Q", 60 },
        { "R", 61 },
        { "S", 62 },
        { "T", 63 },
        { "U", 64 },
        { "V", 65 },
        { "W", 66 },
        { "X", 67 },
        { "Y", 68 },
        { "Z", 69 },
        { @"Num 0", 74 },
        { @"Num 1", 75 },
        { @"Num 2", 76 },
        { @"Num 3", 77 },
        { @"Num 4", 78 },
        { @"Num 5", 79 },
        { @"Num 6", 80 },
        { @"Num 7", 81 },
        { @"Num 8", 82 },
        { @"Num 9", 83 },
        { "Num *", 84 },
        { @"Num + ", 85 },
        { "Num -", 87 },
        { "Num .", 88 },
        { "Num /", 89 },
        { "F1", 90 },
        { "F2", 91 },
        { "F3", 92 },
        { "F4", 93 },
        { "F5", 94 },
        { "F6", 95 },
        { "F7", 96 },
        { "F8", 97 },
        { "F9", 98 },
        { "F10", 99 },
        { "F11", 100 },
        { "F12", 101 },
        { ";", 140 },
        { "=", 141 },
        { ",", 142 },
        { "-", 143 },
        { ".", 144 },
        { "/", 145 },
        { "`", 146 },
        { "[", 149 },
        { "\\", 150 },
        { "]", 151 },
        { "'", 152 }
    };
    #endregion

    #region Interop

    /// <summary>
    /// With IntPtr.Zero as the window, the hot key is tied to the calling thread and WM_HOTKEY
    /// arrives in that thread's message queue with the id in wParam.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    #endregion

    #region Events
    /// <summary>
    /// Raised with the exact string that was passed to Register, not a normalized form, so
    /// subscribers should compare it against their own stored strings.
    /// </summary>
    public event EventHandler<string> HotKeyPressed;

    protected virtual void OnHotKeyPressed(string hotKeyString)
    {
        HotKeyPressed?.Invoke(this, hotKeyString);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Registers the application global hot key
    /// </summary>
    public void Register(string hotKeyString)
    {
        // Blank input, strings without any modifier and strings with an unknown key name are all
        // ignored silently: nothing is registered and the collection is unchanged.
        if (string.IsNullOrWhiteSpace(hotKeyString))
        {
            return;
        }

        var hotKey = GetHotKeyFromString(hotKeyString);

        if (hotKey == null)
        {
            return;
        }

        // Keys maps names to WPF Key values, but the Win32 call needs the virtual-key code.
        var key = KeyInterop.VirtualKeyFromKey(hotKey.Key);

        // Virtual-key codes stay below 0x10000, so the modifiers sit above the low 16 bits and the
        // same key with different modifiers gets a different id. For example, virtual key v with
        // modifier value m gives v + m × 65536. The message filter finds the HotKey by this id.
        hotKey.Id = key + ((int)hotKey.KeyModifier * 0x10000);

        RegisterHotKey(IntPtr.Zero, hotKey.Id, (uint)hotKey.KeyModifier, (uint)key);

        // One subscription serves every registered key: an earlier one is removed first.
        ComponentDispatcher.ThreadFilterMessage -= OnHotKeyPressed;
        ComponentDispatcher.ThreadFilterMessage += OnHotKeyPressed;

        // Registering the same string twice adds a second entry with the same id.
        _registeredHotKeys.Add(hotKey);
    }

    public void Unregister(string hotKeyString)
    {
        if (string.IsNullOrWhiteSpace(hotKeyString))
        {
            return;
        }
        
        // The lookup is by exact, case-sensitive string, and only the first match is released, so
        // a string registered twice still leaves one entry.
        var hotKey = _registeredHotKeys.FirstOrDefault(x => x.HotKeyString == hotKeyString);

        if (hotKey == null)
        {
            return;
        }

        UnregisterHotKey(IntPtr.Zero, hotKey.Id);

        _registeredHotKeys.Remove(hotKey);
    }

    public void UnregisterAll()
    {
        foreach (var hotKey in _registeredHotKeys)
        {
            UnregisterHotKey(IntPtr.Zero, hotKey.Id);
        }
            
        _registeredHotKeys.Clear();
        // The message filter is dropped too, so Register must be called again before any press is
        // reported.
        ComponentDispatcher.ThreadFilterMessage -= OnHotKeyPressed;
    }

    /// <summary>
    /// Runs for every message the thread's dispatcher pumps, and it only claims WM_HOTKEY.
    /// </summary>
    private void OnHotKeyPressed(ref MSG msg, ref bool handled)
    {
        if (handled)
        {
            return;
        }

        if (msg.message != 786) //WM_HOTKEY
        {
            return;
        }

        var hotKeyId = (int)msg.wParam;

        // An id that is not in the collection, such as one just unregistered, raises nothing but
        // is still marked handled.
        var hotKey = _registeredHotKeys.FirstOrDefault(x => x.Id == hotKeyId);

        if (hotKey != null)
        {
            OnHotKeyPressed(hotKey.HotKeyString);
        }

        handled = true;
    }

    /// <summary>
    /// Gets the HotKey from a string representation
    /// </summary>
    private HotKey GetHotKeyFromString(string hotKeyString)
    {
        // Contains is used, so "Shift" anywhere in the string counts, whatever its position.
        var keyModifier = GetKeyModifier(hotKeyString);

        if (keyModifier == KeyModifier.None)
        {
            return null;
        }

        //Gets the bit just after the last "+" char 
        var keyName = hotKeyString.Split(new[] { '+' }).Last();

        // Splitting "Ctrl+Num + " on '+' leaves " " as the last part, and "Ctrl++" leaves an empty
        // one. Both are mapped back to the "Num + " key name, whose table entry ends in a space.
        if (string.IsNullOrEmpty(keyName) || hotKeyString.EndsWith("Num + "))
        {
            keyName = "Num + ";
        }

        // Key names are matched case-sensitively against Keys, so "Ctrl+f5" yields null. By
        // contrast, "Ctrl+Alt+F5" gives Ctrl|Alt and "F5".
        return !Keys.TryGetValue(keyName, out var key) ? null : new HotKey
        {
                KeyModifier = keyModifier,
                Key = (Key)key,
                HotKeyString = hotKeyString
            };
    }
        
    /// <summary>
    /// Gets a KeyModifier enum value from a string
    /// </summary>
    private static KeyModifier GetKeyModifier(string input)
    {
        // Flags are OR-ed, so any combination of the three is possible. If none is found the
        // result stays None, which GetHotKeyFromString rejects.
        var keyModifier = KeyModifier.None;

        if (input.Contains("Alt"))
        {
            keyModifier |= KeyModifier.Alt;
        }

        if (input.Contains("Shift"))
        {
            keyModifier |= KeyModifier.Shift;
        }

        if (input.Contains("Ctrl"))
        {
            keyModifier |= KeyModifier.Ctrl;
        }

        return keyModifier;
    }
    #endregion
        
    #region Field
    /// <summary>
    /// Shared by Register, Unregister, UnregisterAll and the message filter, and it is the only
    /// record of which ids are live.
    /// </summary>
    private Collection<HotKey> _registeredHotKeys = new();
    #endregion
}

/// <summary>
/// Holds one parsed hot key: the WPF key, its modifier flags, the source string (used to unregister
/// and to report presses) and the id computed in Register.
/// </summary>
internal class HotKey
{
    public Key Key { get; set; }

    public KeyModifier KeyModifier { get; set; }

    public string HotKeyString { get; set; }

    public int Id { get; set; }
}
