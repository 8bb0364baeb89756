/*
 * Tests for scenery copies, prefab loading, stickers left by particle hits, and street civilians,
 * each built on World's helpers. Make builds named objects with components and an optional setup,
 * Frames and Seconds advance play, and errors collects logged errors. Several tests also carry
 * state through PlayerPrefs and static managers. Many tests end by asserting that errors is empty,
 * so any error logged along the way fails them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>Clones, tiles, spawns and prefab choice, stickers, civilians.</summary>
public class ComponentTests3 : World
{
    // ---- C13: clones, tiles, spawns, prefab choice ----

    [Fact]
    public void ClonesTilesAndSpawnsFillTheSceneryAndPrefabsLoadAsChosen()
    {
        // The fence starts with one child, Post. A cloneCount of 3 should leave that Post plus
        // three clones, as asserted below.
        var fence = Make("Fence");
        Make("Post", g => g.transform.parent = fence.transform);
        fence.AddComponent<CloneContainer>().cloneCount = 3;
        // The setup reads MeshFilter, so Make must add the listed components before it runs setup.
        // The bounds are 2 by 3, and the tiles asserted below sit at steps of 2 along x and 3
        // along z.
        var floor = Make("Floor", g => g.GetComponent<MeshFilter>().mesh.bounds = new Bounds(Vector3.zero, new Vector3(2, 3, 0)), typeof(MeshFilter), typeof(TileRepeat));
        // The test expects a repeat count of 1 to give nine MeshFilter objects in all. It also
        // expects only one TileRepeat, so the copies do not carry the component.
        floor.GetComponent<TileRepeat>().repeatCount = 1;
        var tree = Make("Tree");
        var rock = Make("Rock");
        // The x positions asserted below follow from these numbers. The spawn centre at 100 plus
        // xMin -10 gives 90, and the 20-unit range split over 5 spawns gives a step of 4, so the
        // spawns sit at 90, 94, 98, 102 and 106.
        var spawner = Make("Forest", g =>
        {
            var s = g.GetComponent<PrefabSpawnManager>();
            s.gameObjectArray = new[] { tree, rock };
            s.spawnCount = 5;
            s.xMin = -10;
            s.xMax = 10;
            s.spawnSequentiallyX = true;
            s.spawnCenter = new Vector3(100, 0, 0);
        }, typeof(PrefabSpawnManager));
        // Clones, tiles and spawns are only checked after two frames of play.
        Frames(2);
        Assert.Equal(new[] { "Post", "Post(Clone)", "Post(Clone)", "Post(Clone)" }, fence.transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new Vector3(3, 3, 3), fence.transform.GetChild(3).position);
        var tiles = Object.FindObjectsOfType<MeshFilter>().Select(m => m.transform.position).ToList();
        Assert.Equal(9, tiles.Count);
        Assert.Contains(new Vector3(-2, 0, 3), tiles);
        Assert.Single(Object.FindObjectsOfType<TileRepeat>());
        var spawned = spawner.transform.Cast<Transform>().ToList();
        // With spawnSequentiallyX the prefabs are taken from the array in turn, wrapping round:
        // tree, rock, tree, rock, tree.
        Assert.Equal(new[] { "Tree(Clone)", "Rock(Clone)", "Tree(Clone)", "Rock(Clone)", "Tree(Clone)" }, spawned.Select(t => t.name));
        Assert.Equal(new[] { 90f, 94, 98, 102, 106 }, spawned.Select(t => t.position.x));
        // Scenery that drifts off one side comes back on the other.
        PrefabSpawnManager.MoveAllOffset(new Vector3(-3, 0, 0));
        Frames(1);
        // Each spawn moves -3. The one at 90 drops to 87, below the range start, and reappears at
        // 110, which is the centre plus xMax.
        Assert.Equal(new[] { 110f, 91, 95, 99, 103 }, spawned.Select(t => t.position.x));

        Engine.RegisterPrefab("Cars/Red", () => new GameObject("Red"));
        Engine.RegisterPrefab("Cars/Blue", () => new GameObject("Blue"));
        // The instance exists right after Make with no frame run, so the loader loads during
        // creation. It joins resourcesPath and the default name into "Cars/Red".
        var garage = Make("Garage", g => { var l = g.GetComponent<PrefabLoader>(); l.resourcesPath = "Cars/"; l.defaultPrefabName = "Red"; }, typeof(PrefabLoader)).GetComponent<PrefabLoader>();
        Assert.Equal("Red(Clone)", garage.prefabInstance.name);
        // The choice is saved under the resources path, so the Reload below picks Blue over the
        // default Red.
        PrefabSelection.Save("Cars/", "Blue");
        garage.prefabInstance.transform.position = new Vector3(1, 2, 3);
        var red = garage.prefabInstance;
        // Reload(true) keeps the old instance's position (1,2,3) on the new one, as the next
        // asserts show.
        garage.Reload(true);
        Assert.Equal("Blue(Clone)", garage.prefabInstance.name);
        Assert.Equal(new Vector3(1, 2, 3), garage.prefabInstance.transform.position);
        // The old Red instance is only null after a frame, because Unity destroys objects at the
        // end of the frame.
        Frames(1);
        Assert.True(red == null);
        // The saved choice wins over the default passed in.
        Assert.Equal("Blue", PrefabSelection.GetSelectedPrefabName("Cars/", "Red"));
        // A saved choice that is gone falls back to the default.
        PrefabSelection.Save("Cars/", "Green");
        // Green was never registered, so loading it fails and the loader returns to Red.
        garage.Reload();
        Assert.Equal("Red(Clone)", garage.prefabInstance.name);
        Assert.Empty(errors);
    }

    // ---- C14: stickers ----

    /// <summary>A car with a door, and a pool of star stickers named as LoadStickers looks for it.</summary>
    GameObject MakeCar(out GameObjectPool pool)
    {
        // The template star is switched off, so only the copies the pool hands out are seen.
        var star = Make("Star");
        star.SetActive(false);
        // The pool is named "StarPool" because LoadStickers looks up a pool by sticker name plus
        // "Pool" (compare the 'MoonPool' error below). It holds four stickers.
        pool = Make("StarPool", g => { var p = g.GetComponent<GameObjectPool>(); p.prefab = star; p.poolSize = 4; }, typeof(GameObjectPool)).GetComponent<GameObjectPool>();
        // Gravity is off so the car stays at (10,0,0), which puts the door at world (11,0,0).
        var car = Make("Car", g => g.transform.position = new Vector3(10, 0, 0), typeof(BoxCollider), typeof(Rigidbody));
        car.GetComponent<Rigidbody>().useGravity = false;
        Make("Door", g => { g.transform.parent = car.transform; g.transform.localPosition = new Vector3(1, 0, 0); }, typeof(BoxCollider));
        return car;
    }

    [Fact]
    public void PaintSplatsStickWhereTheyHitAndARinseTakesThemOff()
    {
        var car = MakeCar(out var pool);
        var door = car.transform.Find("Door");
        var hose = Make("Hose", g => { g.GetComponent<StickyParticles>().stickerPoolName = "StarPool"; g.GetComponent<StickyParticles>().alignToNormal = true; }, typeof(ParticleSystem), typeof(StickyParticles));
        // Both events hit the door with normal (0,0,-1). Only their y values differ: 0.5 for hit
        // and 0 for miss.
        var hit = Engine.MakeParticleCollisionEvent(door.GetComponent<Collider>(), new Vector3(11, 0.5f, -0.5f), new Vector3(0, 0, -1), Vector3.forward);
        var miss = Engine.MakeParticleCollisionEvent(door.GetComponent<Collider>(), new Vector3(11, 0, -0.5f), new Vector3(0, 0, -1), Vector3.forward);
        // Every other event of a hit makes a sticker.
        Engine.SendParticleCollision(hose.GetComponent<ParticleSystem>(), door.gameObject, hit, miss, hit);
        // The three events leave two stickers, which are counted on the car even though they are
        // parented to the door.
        Assert.Equal(2, Sticker.GetStickerCount(car));
        var splat = door.GetChild(0);
        // The sticker sits 0.01 out from the hit point along the normal, from -0.5 to -0.51 on z.
        Assert.Equal(new Vector3(11, 0.5f, -0.51f), splat.position);
        // Because of alignToNormal, the sticker faces Vector3.forward, the reverse of the (0,0,-1)
        // normal.
        Assert.Equal(Vector3.forward, splat.forward);

        // A rinse trigger returns what passes through it to the pool.
        var rinse = Make("Rinse", g => { g.transform.position = new Vector3(11, 0.5f, -0.5f); g.GetComponent<BoxCollider>().isTrigger = true; }, typeof(BoxCollider), typeof(RemoveStickersTrigger));
        // The rinse trigger is placed right on the splat, and the splat needs a collider of its
        // own for the trigger to see it.
        splat.gameObject.AddComponent<BoxCollider>();
        Frames(2);
        Assert.Equal(1, Sticker.GetStickerCount(car));
        // The rinsed sticker goes back under the pool and no longer counts on the car.
        Assert.Same(pool.transform, splat.parent);
        Sticker.RemoveAllStickers(car);
        Assert.Equal(0, Sticker.GetStickerCount(car));

        // The hose slows down to a stop, and starts again at a share of its rate.
        var system = hose.GetComponent<ParticleSystem>();
        system.Play();
        hose.GetComponent<StickyParticles>().ReduceEmissionsOverTime(1);
        Seconds(0.5f);
        // At the halfway point of a one-second slowdown, the rate is expected near half of the
        // default 10.
        Assert.InRange(system.emissionRate, 4, 6);
        Seconds(1);
        Assert.False(system.isPlaying);
        // From these asserts, a share of 0.5 gives rate 5 and speed 2.5, so the full values are 10
        // and 5.
        hose.GetComponent<StickyParticles>().EnableEmissionAtRate(0.5f);
        Assert.Equal(5, system.emissionRate);
        Assert.Equal(2.5f, system.startSpeed);
        Assert.True(system.isPlaying);
        // Started again while still slowing down, it keeps playing.
        hose.GetComponent<StickyParticles>().ReduceEmissionsOverTime(1);
        Seconds(0.2f);
        hose.GetComponent<StickyParticles>().EnableEmissionAtRate(1);
        Seconds(0.2f);
        Assert.True(system.isPlaying);
        Assert.Empty(errors);
    }

    [Fact]
    public void StickersAreSavedWithTheirPlaceOnTheCarAndLoadedBackThere()
    {
        var car = MakeCar(out var pool);
        var door = car.transform.Find("Door");
        // The car is turned 90 degrees so the asserts below show that saving restores its pose
        // afterwards.
        car.transform.eulerAngles = new Vector3(0, 90, 0);
        // This sticker is placed by hand from the pool, so its name is the prefab name "Star" that
        // the XML records.
        var sticker = pool.GetNextObject();
        sticker.transform.parent = door;
        sticker.transform.localPosition = new Vector3(0.5f, 0.25f, 0);
        sticker.transform.localEulerAngles = new Vector3(0, 0, 30);
        sticker.transform.localScale = new Vector3(2, 2, 1);
        Sticker.SaveStickers(car, "CarStickers");
        Assert.Equal(new Vector3(0, 90, 0), car.transform.eulerAngles);
        Assert.Equal(new Vector3(10, 0, 0), car.transform.position);
        Assert.Contains("<name>Star</name>", PlayerPrefs.GetString("CarStickers"));

        Sticker.RemoveAllStickers(car);
        car.transform.position = new Vector3(-5, 0, 0);
        // The car was moved, yet the sticker comes back at its local pose on the door, and the
        // car's own position and rigidbody settings are left as they were.
        Sticker.LoadStickers(car, "CarStickers");
        var loaded = door.GetChild(0);
        Assert.Equal(new Vector3(0.5f, 0.25f, 0), loaded.localPosition);
        // The angle is checked to 3 decimals because the Euler angle goes through a rotation and
        // back.
        Assert.Equal(30, loaded.localEulerAngles.z, 3);
        Assert.Equal(new Vector3(2, 2, 1), loaded.localScale);
        Assert.Equal(new Vector3(-5, 0, 0), car.transform.position);
        Assert.False(car.GetComponent<Rigidbody>().isKinematic);

        // No stickers saves an empty file, which loads nothing; a cleared file too.
        Sticker.RemoveAllStickers(car);
        Sticker.SaveStickers(car, "CarStickers");
        // With no stickers, the saved string is empty.
        Assert.Equal(string.Empty, PlayerPrefs.GetString("CarStickers"));
        Sticker.LoadStickers(car, "CarStickers");
        Sticker.ClearStickerFile("Other");
        // Loading a cleared key or an empty string must not throw or add stickers.
        Sticker.LoadStickers(car, "Other");
        Assert.Equal(0, Sticker.GetStickerCount(car));
        // A sticker whose pool is gone is skipped with an error.
        PlayerPrefs.SetString("CarStickers", "<stickerlist><sticker><name>Moon</name><parent>Door</parent></sticker></stickerlist>");
        Sticker.LoadStickers(car, "CarStickers");
        Assert.Contains("Vehicle: unable to find sticker pool 'MoonPool'", errors);
    }

    // ---- C15: civilians ----

    static Civilian MakeCivilian(string name, Vector3 position)
    {
        var civilian = Make(name, g =>
        {
            g.transform.position = position;
            // Gravity is off so civilians stay on their plane while the test moves them.
            g.GetComponent<Rigidbody>().useGravity = false;
        }, typeof(Animator), typeof(BoxCollider), typeof(Rigidbody), typeof(Shopper)).GetComponent<Civilian>();
        return civilian;
    }

    /// <summary>
    /// Reads the container's current children on each call, so it reflects any change since the
    /// last read.
    /// </summary>
    static GameObject[] Civilians { get { return GameObject.Find("CivilianContainer").transform.Cast<Transform>().Select(t => t.gameObject).ToArray(); } }

    [Fact]
    public void CiviliansWalkTheCityHideInTheOverviewAndCallOutAtABusiness()
    {
        StartMain();
        // The main scene is expected to bring up ten active civilians.
        Assert.Equal(10, Civilians.Count(c => c.activeSelf));
        var states = Civilians.Select(c => c.GetComponent<Civilian>()).ToList();
        // They walk (the animation at speed 1), stand, and turn (at speed 0), by turns, and never hide by themselves.
        var seen = new System.Collections.Generic.HashSet<string>();
        // Over 300 frames, each civilian's state is paired with its animator Speed. Subset then
        // fails on any pair outside the four allowed ones.
        for (var i = 0; i < 300; i++)
        {
            Frames(1);
            foreach (var civilian in states) seen.Add(civilian.state + " " + civilian.GetComponent<Animator>().GetFloat("Speed"));
        }
        Assert.Subset(new System.Collections.Generic.HashSet<string> { "Walking 1", "Walking 0", "Idle 0", "Turning 0" }, seen);
        Assert.Contains("Walking 1", seen);
        Assert.Contains("Idle 0", seen);
        Assert.Contains("Turning 0", seen);

        // The first tap on the view button hides every civilian, and the second brings all ten
        // back.
        Do("tap ViewButton");
        Assert.DoesNotContain(Civilians, c => c.activeSelf);
        Do("tap ViewButton");
        Assert.Equal(10, Civilians.Count(c => c.activeSelf));

        // A shopper who walks into the hot dog stand calls out for hot dogs, and others hear it from them.
        var stand = CapGameManager.GetActiveBuildingAtSite(0);
        // The shopper is placed inside the stand's collider so it meets the stand within the next
        // frames.
        var shopper = MakeCivilian("Shopper", stand.GetComponent<Collider>().bounds.center);
        var friend = MakeCivilian("Friend", stand.transform.position + new Vector3(5, 0.5f, 0));
        Frames(3);
        Assert.True(shopper.transform.Find("ShopperExclamation(Clone)").gameObject.activeSelf);
        // The exclamation mark shows the icon of enterprise 0, the business at site 0.
        Assert.Same(CapGameManager.instance.enterprises[0].iconTexture, shopper.transform.Find("ShopperExclamation(Clone)/Mark").GetComponent<Renderer>().material.mainTexture);
        // The friend is moved to within 0.5 of the shopper so it catches the call-out.
        friend.transform.position = shopper.transform.position + new Vector3(0.5f, 0, 0);
        Frames(3);
        Assert.True(friend.transform.Find("ShopperExclamation(Clone)").gameObject.activeSelf);
        // The call-out is gone after 11 seconds.
        Seconds(11);
        Assert.False(shopper.transform.Find("ShopperExclamation(Clone)").gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void CiviliansWhoMeetStopToTalkThenTurnAway()
    {
        Scenes.RegisterAll();
        // A fixed seed makes the civilians' random choices repeat from run to run.
        Random.seed = 8;
        var a = MakeCivilian("A", Vector3.zero);
        var b = MakeCivilian("B", new Vector3(5, 0, 0));
        Frames(2);
        // Moving B to 0.5 from A makes them meet, and both stand idle.
        b.transform.position = new Vector3(0.5f, 0, 0);
        Frames(1);
        Assert.Equal(Civilian.State.Idle, a.state);
        Assert.Equal(Civilian.State.Idle, b.state);
        // Each new meeting adds to the talk; after two seconds' worth, they turn away from each other.
        for (var i = 0; i < 200 && a.state != Civilian.State.Turning; i++)
        {
            b.transform.position = new Vector3(5, 0, 0);
            Frames(1);
            b.transform.position = new Vector3(0.5f, 0, 0);
            Frames(1);
        }
        Assert.Equal(Civilian.State.Turning, a.state);
        b.transform.position = new Vector3(5, 0, 0);
        for (var i = 0; i < 150 && a.state == Civilian.State.Turning; i++) Frames(1);
        // B stood at +x, so turning away from it leaves A facing west, at 270 degrees.
        Assert.Equal(270, a.transform.eulerAngles.y, 0);
        // Facing east and turned away to face north (heading 0), it ends its turn there.
        a.transform.eulerAngles = new Vector3(0, 90, 0);
        // B is placed just south of A, which faces east at 90 degrees.
        b.transform.position = a.transform.position + new Vector3(0, 0, -0.5f);
        Frames(1);
        Assert.Equal(Civilian.State.Turning, a.state);
        b.transform.position = new Vector3(5, 0, 0);
        for (var i = 0; i < 150 && a.state == Civilian.State.Turning; i++) Frames(1);
        // A is expected to turn away to face north at 0 degrees and leave the Turning state there.
        Assert.NotEqual(Civilian.State.Turning, a.state);
    }

    [Fact]
    public void CiviliansHideAndShowAllTogetherAndForTheFrameRate()
    {
        StartMain();
        // Out of battle the battle manager shows them every frame, so it is left out here.
        Object.FindObjectOfType<BattleManager>().enabled = false;
        var civilians = Civilians;
        // Told to hide in their own time, they run, and vanish at the first thing they meet.
        CivilianManager.HideAllCivilians(false);
        Frames(1);
        // Hiding in their own time makes them all run, with animator Speed 2.
        Assert.All(civilians, c => Assert.Equal(Civilian.State.Hiding, c.GetComponent<Civilian>().state));
        Assert.All(civilians, c => Assert.Equal(2, c.GetComponent<Animator>().GetFloat("Speed")));
        var runner = civilians[0];
        // The runner gets a collider and a gravity-free body so it can hit the lamp placed right
        // on it.
        runner.AddComponent<BoxCollider>();
        runner.AddComponent<Rigidbody>().useGravity = false;
        Make("Lamp", g => g.transform.position = runner.transform.position, typeof(BoxCollider));
        Frames(2);
        Assert.False(runner.activeSelf);
        CivilianManager.ShowAllCivilians();
        Assert.All(civilians, c => Assert.True(c.activeSelf));
        // Showing brings them all back at once, every one in the Turning state.
        Assert.All(civilians, c => Assert.Equal(Civilian.State.Turning, c.GetComponent<Civilian>().state));

        // Below 20 frames a second they hide; above 30 they come back.
        var frame = Time.frameCount;
        var start = Time.realtimeSinceStartup;
        // The real-time clock is replaced so each frame counts as 0.1 seconds, which is 10 frames
        // a second.
        Engine.realtimeClock = () => start + (Time.frameCount - frame) * 0.1;
        Frames(60);
        Assert.True(FpsCounter.fps < 20);
        Assert.DoesNotContain(civilians, c => c.activeSelf);
        var slow = Time.realtimeSinceStartup;
        frame = Time.frameCount;
        // Now each frame counts as 0.02 seconds, which is 50 frames a second. Between 20 and 30
        // frames a second the civilians keep their last state.
        Engine.realtimeClock = () => slow + (Time.frameCount - frame) * 0.02;
        Seconds(4);
        Assert.True(FpsCounter.fps > 30);
        Assert.All(civilians, c => Assert.True(c.activeSelf));
        // One that wandered off the street is put back at its end, facing in.
        civilians[1].transform.position = new Vector3(10000, 0, 7.66f);
        Seconds(1.1f);
        // The stray civilian is put back at the manager's xMax.
        Assert.Equal(Object.FindObjectOfType<CivilianManager>().xMax, civilians[1].transform.position.x);
    }
}
