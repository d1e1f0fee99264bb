/*
 * Gives each thread its own lazily created T, built with new T() on that thread's first
 * GetInstance call.
 */
using System;



public static class ThreadStaticHolder<T> where T : new()
{
    [ThreadStatic]
    private static T instance;

    public static T GetInstance()
    {
        if (instance == null)
            instance = new T();
        return instance;
    }
}
