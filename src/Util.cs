/*
 * Extension helpers that climb a transform to its root object, and that pick the item whose mapped
 * value is largest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

static class Util {

    public static GameObject GetUltimateParent(this Component c) {
        return c.transform.GetUltimateParent().gameObject;
    }

    public static GameObject GetUltimateParent(this GameObject obj) {
        return obj.transform.GetUltimateParent().gameObject;
    }

    public static GameObject GetUltimateParent(this Transform t) {
        if (t == null) {
            return null;
        }

        // Follows parent links to the topmost transform; an object without a parent returns
        // itself.
        while (t != null && t.parent != null) {
            t = t.parent;
        }

        return t.gameObject;
    }

    public static Item ArgMax<Item, Value>(this IEnumerable<Item> items, Func<Item, Value> map)
        where Value : IComparable {

        // The running maximum starts at default(Value), so only values above it count. For ints,
        // items mapping to -1 and -2 give default(Item), as an empty sequence does. On ties the
        // earliest item is kept.
        var argMax = default(Item);
        var max = default(Value);

        foreach (var item in items) {
            var value = map(item);
            if (value.CompareTo(max) > 0) {
                argMax = item;
                max = value;
            }
        }

        return argMax;
    }
}
