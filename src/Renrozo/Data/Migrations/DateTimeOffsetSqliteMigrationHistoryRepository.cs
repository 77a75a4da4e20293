/*
 * Supplies a SQLite migration history repository whose lock methods take no database lock. Both
 * acquire methods return a DatabaseLock that holds the repository and does nothing when disposed
 * or asked to reacquire.
 */
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Migrations.Internal;

namespace Renrozo.Data.Migrations;

public sealed class DatabaseLock(IHistoryRepository historyRepository) : IMigrationsDatabaseLock
{
	public IHistoryRepository HistoryRepository { get; } = historyRepository;

	public void Dispose()
	{
		// Do not do any actual work here.
	}

	public ValueTask DisposeAsync()
	{
		return ValueTask.CompletedTask;
	}

	/// <summary>
	/// Returns the same instance whatever the flags say, because there is no real lock to lose or
	/// take again.
	/// </summary>
	public IMigrationsDatabaseLock ReacquireIfNeeded(bool lockReleased, bool? connectionOpen)
	{
		return this;
	}

	public Task<IMigrationsDatabaseLock> ReacquireIfNeededAsync(bool lockReleased, bool? connectionOpen, CancellationToken cancellationToken = default)
	{
		return Task.FromResult<IMigrationsDatabaseLock>(this);
	}
}

public class DateTimeOffsetSqliteMigrationHistoryRepository(HistoryRepositoryDependencies dependencies) :
	SqliteHistoryRepository(dependencies)
{
	/// <summary>
	/// Overrides the base lock without calling it, so migrations run through this repository wait
	/// on no lock.
	/// </summary>
	public override IMigrationsDatabaseLock AcquireDatabaseLock()
	{
		// Do not do any actual work here.
		return new DatabaseLock(this);
	}

	public override Task<IMigrationsDatabaseLock> AcquireDatabaseLockAsync(CancellationToken cancellationToken = default)
	{
		// Do not do any actual work here.
		return Task.FromResult<IMigrationsDatabaseLock>(new DatabaseLock(this));
	}
}
