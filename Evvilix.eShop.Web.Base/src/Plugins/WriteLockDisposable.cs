using System;
using System.Threading;

namespace Evvilix.eShop.Web.Base.Plugins
{
	/// <summary>
	/// 一个继承可分配接口的类
	/// </summary>
	public class WriteLockDisposable : IDisposable
	{
		private readonly ReaderWriterLockSlim _rwLock;

		/// <summary>
		/// 初始化 <see cref="WriteLockDisposable" /> 类的新实例
		/// <param name="rwLock">读写锁</param>
		/// </summary>
		public WriteLockDisposable(ReaderWriterLockSlim rwLock)
		{
			_rwLock = rwLock;
			// The lock is taken in the constructor and released in Dispose, so this is meant only
			// for using blocks; the lock is not recursive.
			_rwLock.EnterWriteLock();
		}

		/// <summary>
		/// 执行与释放或重置非托管资源相关的应用程序定义的任务
		/// </summary>
		void IDisposable.Dispose()
		{
			_rwLock.ExitWriteLock();
		}
	}
}
