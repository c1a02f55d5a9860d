/*
 * Defines an account that can be cloned and compared, and that exposes its identity host instance.
 */
namespace SourceTree.Api.Host.Identity.Model
{
    using System;
    using SourceTree.Model;

    public interface IIdentityAccount : IAccount, ICloneable, IComparable
    {
        IIdentityHostInstance IdentityHostInstance { get; }
    }
}
