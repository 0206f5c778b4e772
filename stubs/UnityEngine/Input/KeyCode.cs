// Stand-in for Unity's KeyCode: the keyboard's keys, by name.
namespace UnityEngine
{
    /// <summary>
    /// Values count up from 0, but Unity's mostly follow ASCII codes, so casts to int differ.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Pause, Escape, Space, Comma, Minus, Period,
        Slash, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8,
        Alpha9, Semicolon, Equals, LeftBracket, Backslash, RightBracket, BackQuote, A, B, C,
        D, E, F, G, H, I, J, K, L, M,
        N, O, P, Q, R, S, T, U, V, W,
        X, Y, Z, Delete, UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home,
        End, PageUp, PageDown, F1, F2, F3, F4, F5, F6, F7,
        F8, F9, F10, F11, F12, RightShift, LeftShift, RightControl, LeftControl, RightAlt,
        LeftAlt, RightCommand, LeftCommand, LeftWindows, RightWindows, Print, SysReq
    }
}
