// Stand-in for UniRx's UnityEqualityComparer (neuecc): equality comparers for Unity's value types, exact field
// equality (their Equals). The game (NotifierProperty.cs) names it without importing UniRx, so it is declared in the
// global namespace here.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UnityEqualityComparer
{
    public static readonly IEqualityComparer<Vector2> Vector2 = EqualityComparer<Vector2>.Default;
    public static readonly IEqualityComparer<Vector3> Vector3 = EqualityComparer<Vector3>.Default;
    public static readonly IEqualityComparer<Vector4> Vector4 = EqualityComparer<Vector4>.Default;
    public static readonly IEqualityComparer<Color> Color = EqualityComparer<Color>.Default;
    public static readonly IEqualityComparer<Rect> Rect = EqualityComparer<Rect>.Default;
    public static readonly IEqualityComparer<Bounds> Bounds = EqualityComparer<Bounds>.Default;
    public static readonly IEqualityComparer<Quaternion> Quaternion = EqualityComparer<Quaternion>.Default;
    public static readonly IEqualityComparer<Vector2Int> Vector2Int = EqualityComparer<Vector2Int>.Default;
    public static readonly IEqualityComparer<Vector3Int> Vector3Int = EqualityComparer<Vector3Int>.Default;

    /// <summary>The comparer for T: the one above for a Unity value type, else T's default equality.</summary>
    public static IEqualityComparer<T> GetDefault<T>() => EqualityComparer<T>.Default;
}
