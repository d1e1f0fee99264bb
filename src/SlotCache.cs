/*
 * Declares an abstract disposable slot source whose single shared instance, created once for each
 * T, is a PooledBufferManager.
 */
using System;



internal abstract class SlotCache<T> : IDisposable
{
    public abstract IResultProvider<T> GetSlot(int size);
    public abstract int SlotCount();
    protected abstract void Release(bool disposing);
    
    private static readonly SlotCache<T> instance = new PooledBufferManager<T>();
    public static SlotCache<T> Instance() 
    { 
        return SlotCache<T>.instance; 
    }
    
    #region IDisposable Support
    public void Dispose()
    {
        // Dispose passes true to Release; SuppressFinalize then keeps the runtime from finalizing
        // this object.
        this.Release(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
