/*
 * Tests PrefabCacheManager pooling. DestroyObject deactivates a pooled instance at once, but the
 * instance returns to its pool only in LateUpdate, so a Host.Frame must run before Instantiate can
 * hand it out again. Instances of prefabs tagged Uncache, and objects the pool never made, are
 * destroyed rather than pooled.
 */
using ALVELIA;
using UnityEngine;
using Xunit;

public class PrefabPoolTests : HostTest
{
	private readonly PrefabCacheManager pool;
	private readonly GameObject prefab;

	public PrefabPoolTests()
	{
		pool = new GameObject("Pool").AddComponent<PrefabCacheManager>();
		prefab = new GameObject("Bullet", false);
	}

	[Fact]
	public void ReleasedInstanceIsReusedAfterLateUpdate()
	{
		GameObject first = pool.Instantiate(prefab, null);
		pool.DestroyObject(first);
		Assert.False(first.activeSelf);

		// Not back in the pool before LateUpdate has run.
		GameObject second = pool.Instantiate(prefab, null);
		Assert.NotSame(first, second);

		Host.Frame();
		GameObject third = pool.Instantiate(prefab, pool.transform);
		// A reused instance is the same object, active again and parented to the requested
		// transform.
		Assert.Same(first, third);
		Assert.True(third.activeSelf);
		Assert.Same(pool.transform, third.transform.parent);

		// A pooled child goes back to its own pool with its pooled parent.
		var partPrefab = new GameObject("Barrel", false);
		GameObject part = pool.Instantiate(partPrefab, third.transform);
		pool.DestroyObject(third);
		Host.Frame();
		// The part went back along with its released parent, so after the frame it is detached and
		// is the next instance of its own prefab.
		Assert.Null(part.transform.parent);
		Assert.Same(part, pool.Instantiate(partPrefab, null));
	}

	[Fact]
	public void UncacheTagAndForeignObjectsAreDestroyed()
	{
		prefab.tag = "Uncache";
		GameObject uncached = pool.Instantiate(prefab, null);
		Assert.False(uncached.TryGetComponent<PrefabInstanceCacheInfo>(out _));
		pool.DestroyObject(uncached);
		// An uncached instance lives until the next frame, while a foreign object is gone at once.
		// A null prefab yields null.
		Assert.True(uncached);
		Host.Frame();
		Assert.False(uncached);

		var foreign = new GameObject("Foreign");
		pool.DestroyObject(foreign);
		Assert.False(foreign);
		Assert.Null(pool.Instantiate(null, null));
	}
}
