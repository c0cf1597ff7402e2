using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace WindowsFirewallControl.Utils
{
   /// <summary>
   /// Hotkey modifiers.
   /// </summary>
   [Flags]
   public enum KeyModifier
   {
      None = 0,
      Alt = 1,
      Ctrl = 2,
      NoRepeat = 0x4000,
      Shift = 4,
      Win = 8
   }

   /// <summary>
   /// Definition of a local hook to a key.
   /// </summary>
   public class HotKey
   {
      public Key Key { get; set; }
      public KeyModifier KeyModifier { get; set; }
      public int Id { get; set; }
   }

   /// <summary>
   /// Class for local hooks to key.
   /// </summary>
   internal static class HotKeys
   {
      private static List<HotKey> m_RegisteredHotKeys;

      [DllImport("user32.dll")]
      private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vlc);

      [DllImport("user32.dll")]
      private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

      /// <summary>
      /// Value of the hotkey message.
      /// </summary>
      private const int WM_HOTKEY = 0x0312;

      /// <summary>
      /// Register a hotkey.
      /// </summary>
      /// <param name="hotKey">The hotkey to register.</param>
      internal static void Register(HotKey hotKey)
      {
         var vlc = KeyInterop.VirtualKeyFromKey(hotKey.Key);
         // Packs the modifier flags above the low 16 bits that hold the virtual key, so each key
         // and modifier pair gets its own id. For example, Ctrl (2) with virtual key 0x41 gives
         // 0x20041. Registering the same pair twice gives the same id.
         hotKey.Id = vlc + (int)hotKey.KeyModifier * 0x10000;
         // A zero window handle binds the hotkey to the calling thread, so WM_HOTKEY arrives in
         // that thread's message queue. That is why the handler listens on ComponentDispatcher and
         // not on a window.
         RegisterHotKey(IntPtr.Zero, hotKey.Id, (uint)hotKey.KeyModifier, (uint)vlc);

         if (m_RegisteredHotKeys == null)
         {
            m_RegisteredHotKeys = new List<HotKey>();
            // The filter is attached only once, when the list is first created.
            ComponentDispatcher.ThreadFilterMessage += OnHotKeyPressed;
         }

         m_RegisteredHotKeys.Add(hotKey);
      }

      /// <summary>
      /// Unregister a hotkey.
      /// </summary>
      /// <param name="hotKey">The hotkey to remove.</param>
      internal static void Unregister(HotKey hotKey)
      {
         if (m_RegisteredHotKeys == null || !m_RegisteredHotKeys.Contains(hotKey))
            return;
         UnregisterHotKey(IntPtr.Zero, hotKey.Id);
         m_RegisteredHotKeys.Remove(hotKey);
      }

      /// <summary>
      /// Unregister all hotkeys.
      /// </summary>
      internal static void UnregisterAll()
      {
         if (m_RegisteredHotKeys == null)
            return;

         // The list is left as it is, so Unregister still finds these entries afterward.
         foreach (var registeredHotKey in m_RegisteredHotKeys)
            UnregisterHotKey(IntPtr.Zero, registeredHotKey.Id);
      }

      private static void OnHotKeyPressed(ref MSG msg, ref bool handled)
      {
         if (handled)
            return;
         if (msg.message != WM_HOTKEY)
            return;

         int id = (int)msg.wParam;
         var hotKey = m_RegisteredHotKeys.FirstOrDefault(x => x.Id == id);
         if (hotKey != null)
            Manager.Instance.OnHotKeyPressed(hotKey, null);

         // Every WM_HOTKEY is marked as handled, even when its id matches no registered hotkey.
         handled = true;
      }
   }
}
