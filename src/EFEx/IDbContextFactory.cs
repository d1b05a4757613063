/*
 * Hands out an EF Core DbContext; the factory itself is IDisposable, so its owner disposes it.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库工厂
    /// </summary>
    public interface IDbContextFactory : IDisposable
    {
        DbContext GetDBContext();
    }
}
