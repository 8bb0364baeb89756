/*
 * Tests for gates, path following, effect triggers, fades, floating text, fog, day and night,
 * collision relays, tap targets, falling GUI textures, shadow text, talk bubbles, and the utility,
 * CSV, XML, overlay and share helpers. Racer and NotifyLog are small test-only types. Racer
 * exposes two protected DynamicObject fields for asserts. NotifyLog turns ColliderNotify's relayed
 * messages into strings, and its heard list records them in the order they arrive. Box builds the
 * collider objects most tests use.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>A racer for the effect triggers: what DynamicObject keeps to itself, shown.</summary>
public class Racer : DynamicObject
{
    /// <summary>
    /// Read-only views of DynamicObject's protected input and ramp state, so tests can assert on
    /// them.
    /// </summary>
    public SpeedInputState speed { get { return speedInputState; } }
    public bool turboRamp { get { return isTurboRamp; } }
}

/// <summary>What a ColliderNotify tells the object it points at.</summary>
public class NotifyLog : MonoBehaviour
{
    /// <summary>
    /// Each relayed message adds one line of the form "verb source by incoming collider", in
    /// arrival order.
    /// </summary>
    public readonly System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
    void OnRemoteCollisionEnter(ColliderNotify.ColliderNotifyData data) { heard.Add("hit " + data.source.name + " by " + data.incomingCollider.name); }
    void OnRemoteTriggerEnter(ColliderNotify.ColliderNotifyData data) { heard.Add("entered " + data.source.name + " by " + data.incomingCollider.name); }
    void OnRemoteTriggerExit(ColliderNotify.ColliderNotifyData data) { heard.Add("left " + data.source.name + " by " + data.incomingCollider.name); }
}

/// <summary>Gates and navigation, effect triggers, fog and daylight, collider relays, tap targets, screen text, and the data helpers.</summary>
public class ComponentTests4 : World
{
    /// <summary>
    /// Every box gets a BoxCollider first, then any extra components. With body set, it also gets a
    /// gravity-free Rigidbody. Unity sends collision and trigger messages only when at least one
    /// side has a Rigidbody.
    /// </summary>
    static GameObject Box(string name, Vector3 position, bool trigger = false, bool body = false, params System.Type[] components)
    {
        var go = Make(name, g =>
        {
            g.transform.position = position;
            g.GetComponent<BoxCollider>().isTrigger = trigger;
            if (body) g.AddComponent<Rigidbody>().useGravity = false;
        }, new[] { typeof(BoxCollider) }.Concat(components).ToArray());
        return go;
    }

    // ---- C16: Gate and its trigger, NavTest ----

    [Fact]
    public void GatesSwingOpenAndShutAndAWalkerHeadsForItsGoal()
    {
        var door = Make("Door");
        var gate = Make("Gate", g => g.GetComponent<Gate>().gateDoors = new[] { new Gate.GateDoor { gateDoorObject = door, openEulers = new Vector3(0, 90, 0) } }, typeof(Gate)).GetComponent<Gate>();
        // The door turns towards openEulers over time. After 1 second it is part way, between 10
        // and 80 degrees, and it is fully open after 6 seconds in all.
        gate.Open();
        Seconds(1);
        Assert.InRange(door.transform.localEulerAngles.y, 10, 80);
        Seconds(5);
        Assert.InRange(door.transform.localEulerAngles.y, 89, 90);
        gate.Close();
        Seconds(6);
        Assert.InRange(door.transform.localEulerAngles.y, 0, 1);

        // Its trigger keeps it open while a friendly soldier stands in it, and shuts it a step after he leaves.
        var trigger = Box("GateTrigger", Vector3.zero, true, false, typeof(GateTrigger));
        trigger.tag = "Player";
        trigger.GetComponent<GateTrigger>().controlledGate = gate;
        var soldier = Box("Soldier", new Vector3(0, 0, 5), false, true);
        soldier.tag = "Player";
        // The soldier is tagged Player and carries a disabled Soldier component.
        soldier.AddComponent<Soldier>().enabled = false;
        Frames(2);
        Assert.False(gate.isOpen);
        soldier.transform.position = Vector3.zero;
        Frames(2);
        Assert.True(gate.isOpen);
        soldier.transform.position = new Vector3(0, 0, 5);
        // The gate shuts within three frames of the soldier leaving.
        Frames(3);
        Assert.False(gate.isOpen);

        var goal = Make("Goal", g => g.transform.position = new Vector3(7, 0, 0));
        // NavTest drives the NavMeshAgent towards the goal 7 units along x.
        var walker = Make("Walker", g => g.GetComponent<NavTest>().goal = goal.transform, typeof(NavMeshAgent), typeof(Animator), typeof(NavTest));
        Seconds(1);
        // Halfway after 1 second means 3.5 units a second.
        Assert.Equal(3.5f, walker.transform.position.x, 1);
        // Speed is the square of the velocity, 3.5 × 3.5 = 12.25, checked to 2 decimals.
        Assert.Equal(3.5f * 3.5f, walker.GetComponent<Animator>().GetFloat("Speed"), 2);
        Seconds(2);
        Assert.Equal(7, walker.transform.position.x, 2);
        // At the goal the agent has stopped, so Speed is 0.
        Assert.Equal(0, walker.GetComponent<Animator>().GetFloat("Speed"));
    }

    // ---- C17: effect triggers, effect text, fog, day and night ----

    [Fact]
    public void PickupsRampsAndMinesActOnARacerThatMeetsThem()
    {
        Scenes.RegisterAll();
        MakeCamera(new Vector3(0, 5, -10));
        // The mine's explosion prefab is registered here so the mine can spawn it by name.
        Engine.RegisterPrefab("ExplosionEffect", () => new GameObject("ExplosionEffect").AddComponent<ParticleSystem>().gameObject);
        var racer = Box("Racer", new Vector3(-10, 0, 0), false, true, typeof(Racer)).GetComponent<Racer>();
        // Every pickup is a trigger except FadeOnCollision, which is a solid obstacle. The effect
        // type here only decides that. Pickups other than the turbo set their type afterwards.
        System.Func<string, EffectTrigger.Effect, float, GameObject> place = (name, type, x) => Box(name, new Vector3(x, 0, 0), type != EffectTrigger.Effect.FadeOnCollision, false, typeof(Fade), typeof(EffectTrigger));
        var turbo = place("Turbo", EffectTrigger.Effect.TurboItem, 0);
        turbo.GetComponent<EffectTrigger>().effectText = "TURBO!";
        var star = place("Star", EffectTrigger.Effect.Invincibility, 10);
        star.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.Invincibility;
        var ramp = place("Ramp", EffectTrigger.Effect.TurboRamp, 20);
        ramp.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.TurboRamp;
        ramp.transform.eulerAngles = new Vector3(-60, 0, 0);
        var mine = place("Mine", EffectTrigger.Effect.Mine, 30);
        mine.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.Mine;
        // The mine fades over one second, but its Fade is off until something sets it off.
        mine.GetComponent<Fade>().EndTime = 1;
        Frames(1);
        Assert.False(mine.GetComponent<Fade>().enabled);
        // The turbo's floating text is made at start as a hidden child.
        var text = turbo.transform.Find("EffectText(Clone)").gameObject;
        Assert.False(text.activeSelf);

        racer.transform.position = turbo.transform.position;
        Frames(2);
        Assert.Equal(DynamicObject.SpeedInputState.Turbo, racer.speed);
        // On pickup, the text is shown and detached from the pickup so it outlives it.
        Assert.True(text.activeSelf && text.transform.parent == null);
        Assert.Equal("TURBO!", text.GetComponent<TextMesh>().text);
        // The pickup's collider goes off at once, so it cannot be collected twice while it fades.
        Assert.False(turbo.GetComponent<Collider>().enabled);
        Seconds(1.1f);
        Assert.True(turbo == null, "picked up, faded and gone");

        // Input is reset so the Turbo state asserted next comes from the star.
        racer.ResetInput();
        racer.transform.position = star.transform.position;
        Frames(2);
        Assert.True(racer.isInvincible);
        Assert.Equal(DynamicObject.SpeedInputState.Turbo, racer.speed);

        racer.transform.position = ramp.transform.position;
        Frames(2);
        Assert.True(racer.turboRamp);
        // The printed vectors are compared, so tiny float differences do not fail the check. The
        // racer's forward is turned to the ramp's up.
        Assert.Equal(ramp.transform.up.ToString(), racer.transform.forward.ToString());

        // An invincible racer rides through a mine; a vulnerable one is thrown by it.
        racer.transform.rotation = Quaternion.identity;
        // The racer is placed just short of the mine, on its -x side.
        racer.transform.position = mine.transform.position + new Vector3(-0.5f, 0, 0);
        Frames(2);
        // Being invincible, the racer is not pushed at all.
        Assert.Equal(Vector3.zero, racer.GetComponent<Rigidbody>().velocity);
        var effect = GameObject.Find("ExplosionEffect(Clone)");
        Assert.True(effect.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(mine.GetComponent<Fade>().enabled);
        Seconds(1.1f);
        Assert.True(mine == null);
        Seconds(1);
        // The explosion effect is gone one second after the mine.
        Assert.True(effect == null);

        var second = place("Mine", EffectTrigger.Effect.Mine, 40);
        second.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.Mine;
        // Six seconds pass so invincibility runs out before the second mine.
        Seconds(6);
        Assert.False(racer.isInvincible);
        racer.transform.position = second.transform.position + new Vector3(-0.5f, 0, 0);
        Frames(2);
        // The racer comes from -x, so being thrown back means a negative x velocity.
        Assert.True(racer.GetComponent<Rigidbody>().velocity.x < 0, "thrown back from the mine");
        Assert.Equal(DynamicObject.SpeedInputState.Braking, racer.speed);
        Assert.Empty(errors);
    }

    [Fact]
    public void ObstaclesFadeAwayWhenHitAndVanishAtOnceBeforeAnInvincibleRacer()
    {
        var racer = Box("Racer", new Vector3(-10, 0, 0), false, true, typeof(Racer)).GetComponent<Racer>();
        // A cone is a solid box (not a trigger) with a renderer and a Fade, which FadeOnCollision
        // sets off.
        System.Func<float, GameObject> cone = x => Box("Cone", new Vector3(x, 0, 0), false, false, typeof(MeshRenderer), typeof(Fade), typeof(EffectTrigger));
        var first = cone(0);
        first.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.FadeOnCollision;
        var fade = first.GetComponent<Fade>();
        fade.StartColor = Color.white;
        fade.EndColor = Color.clear;
        fade.EndTime = 1;
        // The first cone's fade is set up but switched off until the racer hits it.
        fade.enabled = false;
        var second = cone(10);
        second.GetComponent<EffectTrigger>().type = EffectTrigger.Effect.FadeOnCollision;
        Frames(1);
        racer.transform.position = new Vector3(-0.5f, 0, 0);
        Frames(2);
        Assert.True(fade.enabled);
        Seconds(0.6f);
        // Partway through the fade, the collider is off so the racer can pass.
        Assert.False(first.GetComponent<Collider>().enabled);
        Seconds(0.5f);
        // With EndTime 1, the cone is destroyed once its one-second fade ends.
        Assert.True(first == null);

        // An invincible racer removes the second cone within two frames, with no fade.
        racer.DoInvincibility();
        racer.transform.position = new Vector3(9.5f, 0, 0);
        Frames(2);
        Assert.True(second == null);
    }

    [Fact]
    public void EffectTextShowsWhereItIsToldAndFloatsUp()
    {
        Scenes.RegisterAll();
        MakeCamera(new Vector3(0, 0, -10));
        var coin = Make("Coin", g => g.GetComponent<EffectText>().effectText = "+100", typeof(EffectText)).GetComponent<EffectText>();
        Frames(1);
        // At start, text is taken from the effectText field.
        Assert.Equal("+100", coin.text);
        coin.text = "+200";
        coin.fontSize = 40;
        // The copy shown is unparented and uses the text and font size set just before.
        coin.ShowText(new Vector3(3, 1, 0), true);
        var shown = GameObject.Find("EffectText(Clone)");
        Assert.Null(shown.transform.parent);
        Assert.Equal("+200", shown.GetComponent<TextMesh>().text);
        Assert.Equal(40, shown.GetComponent<TextMesh>().fontSize);
        Seconds(8);
        // Over 8 seconds the text rises from y 1 to y 5.
        Assert.Equal(5, shown.transform.position.y, 1);
        // Text faces away from the camera, so it reads the right way round.
        Assert.Equal((shown.transform.position - Camera.main.transform.position).normalized.ToString(), shown.transform.forward.ToString());
    }

    [Fact]
    public void FogComesDownBelowItsLevelAndDayTurnsToNight()
    {
        var camera = MakeCamera(new Vector3(0, 10, 0));
        var sky = camera.gameObject;
        // Three child bands are made under the camera, all blue. Child 0 is Top and child 2 is
        // Bottom.
        foreach (var band in new[] { "Top", "Centre", "Bottom" })
        {
            var b = Make(band, g => g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null));
            b.transform.parent = sky.transform;
            b.GetComponent<Renderer>().material.color = Color.blue;
        }
        sky.AddComponent<GradientBackground>();
        var mist = Make("Mist");
        // The lake's fog object sits at height 0. The camera starts above it at 10.
        Make("Lake", g => { var f = g.GetComponent<FogTriggerObject>(); f.volumeFogObject = mist; f.fogColor = Color.magenta; f.linearFogEnd = 50; }, typeof(FogTriggerObject));
        Frames(1);
        Assert.False(RenderSettings.fog);
        // Once the camera is below the lake's height, fog turns on with the lake's colour and end
        // distance.
        camera.transform.position = new Vector3(0, -1, 0);
        Frames(1);
        Assert.True(RenderSettings.fog);
        Assert.Equal(Color.magenta, RenderSettings.fogColor);
        Assert.Equal(50, RenderSettings.fogEndDistance);
        // While fogged, the volume mist object is hidden and the bottom band takes the fog colour.
        Assert.False(mist.activeSelf);
        Assert.Equal(Color.magenta, sky.transform.GetChild(2).GetComponent<Renderer>().material.color);
        camera.transform.position = new Vector3(0, 1, 0);
        Frames(1);
        Assert.False(RenderSettings.fog);
        Assert.True(mist.activeSelf);
        // Back above, the fog is off, the mist returns and the band colours are restored.
        Assert.Equal(Color.blue, sky.transform.GetChild(0).GetComponent<Renderer>().material.color);

        Light sun = Make("Sun", null, typeof(Light)).GetComponent<Light>(), moon = Make("Moon", null, typeof(Light)).GetComponent<Light>();
        var clock = Make("Clock", g => { var d = g.GetComponent<DayNightController>(); d.dayDirectionalLight = sun; d.nightDirectionalLight = moon; d.dayAmbient = Color.white; d.nightAmbient = Color.black; }, typeof(DayNightController)).GetComponent<DayNightController>();
        clock.MakeDay();
        Assert.True(sun.enabled && !moon.enabled);
        // The toggle takes an optional clip.
        clock.ToggleDayNight(new AudioClip());
        Assert.False(clock.isDay);
        Assert.True(moon.enabled && !sun.enabled);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        // Toggling back to day with no clip restores the day ambient colour.
        clock.ToggleDayNight();
        Assert.Equal(Color.white, RenderSettings.ambientLight);
    }

    // ---- C18: collider relays, tap targets, falling textures, shadow text, talk bubbles ----

    [Fact]
    public void CollidersRelayTheirHitsAndDeactivateWhatTheyAreToldTo()
    {
        var log = Make("Car", null, typeof(NotifyLog)).GetComponent<NotifyLog>();
        // The bumper is solid with a body, so the ball starting inside it gives a collision
        // message.
        Box("Bumper", Vector3.zero, false, true, typeof(ColliderNotify)).GetComponent<ColliderNotify>().objectToNotify = log.gameObject;
        var sensor = Box("Sensor", new Vector3(10, 0, 0), true, false, typeof(ColliderNotify)).GetComponent<ColliderNotify>();
        sensor.objectToNotify = log.gameObject;
        // The sensor also relays trigger enter and exit, so it logs both ball movements.
        sensor.notifyOnTriggerEnter = sensor.notifyOnTriggerExit = true;
        var ball = Box("Ball", new Vector3(0.5f, 0, 0), false, true);
        Frames(2);
        ball.transform.position = new Vector3(10, 0, 0);
        Frames(2);
        ball.transform.position = new Vector3(20, 0, 0);
        Frames(2);
        // The log keeps one line for each relayed event, in order.
        Assert.Equal(new[] { "hit Bumper by Ball", "entered Sensor by Ball", "left Sensor by Ball" }, log.heard);

        var net = Box("Net", new Vector3(30, 0, 0), false, false, typeof(DeactivateColliders));
        net.GetComponent<DeactivateColliders>().targetNames = new[] { "Ball" };
        // The rock is above the net and falls onto it at the same time as the ball, but its name
        // is not in the list.
        var rock = Box("Rock", new Vector3(29.5f, 2, 0), false, true);
        ball.transform.position = new Vector3(30.5f, -0.5f, 0);
        Frames(2);
        Assert.False(ball.activeSelf);
        Assert.True(rock.activeSelf);
        // With an empty name list, the rock is switched off too, so the list narrows which
        // colliders count.
        net.GetComponent<DeactivateColliders>().targetNames = new string[0];
        rock.transform.position = new Vector3(30, 0.5f, 0);
        Frames(2);
        Assert.False(rock.activeSelf);
    }

    [Fact]
    public void TapTargetsBurstWhenTappedAndComeBackAfterASecond()
    {
        var burst = Make("Burst");
        var balloon = Make("Balloon", g =>
        {
            g.transform.position = new Vector3(0, -5, 0);
            var t = g.GetComponent<TapTarget>();
            t.explosionPrefab = burst;
            t.spawnRange = new Vector2(-3, 3);
            t.shouldFloat = true;
            g.GetComponent<TapObject>().displayName = "Red balloon";
        }, typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(AudioSource), typeof(TapObject), typeof(TapTarget));
        Frames(1);
        // The balloon starts hidden.
        Assert.False(balloon.GetComponent<Renderer>().enabled);
        Seconds(1.1f);
        Assert.True(balloon.GetComponent<Renderer>().enabled);
        // It reappears after about a second at a random x within spawnRange.
        Assert.InRange(balloon.transform.position.x, -3, 3);
        Seconds(0.5f);
        Assert.True(balloon.transform.position.y > -5, "floats up");

        Assert.Equal("Red balloon", TapObject.GetFromCollider(balloon.GetComponent<Collider>()).displayName);
        // A tap shows the burst as a child and plays the sound.
        balloon.GetComponent<TapTarget>().DoTapped();
        var explosion = balloon.transform.Find("Burst(Clone)").gameObject;
        Assert.True(explosion.activeSelf);
        Assert.True(balloon.GetComponent<AudioSource>().isPlaying);
        Seconds(0.5f);
        // Half a second after the tap, the balloon has shrunk to nothing.
        Assert.Equal(Vector3.zero, balloon.transform.localScale);
        Seconds(0.8f);
        Assert.Equal(Vector3.one, balloon.transform.localScale);
        Assert.False(explosion.activeSelf);
        // Once back to full size, the burst is hidden and the balloon returns to its start height
        // of -5.
        Assert.Equal(-5, balloon.transform.position.y, 0);
        // It comes back once and stays where it came back.
        var back = balloon.transform.position.x;
        Seconds(0.5f);
        Assert.Equal(back, balloon.transform.position.x);
    }

    [Fact]
    public void ScreenTexturesFallUntilTheyLandOnAnAttachArea()
    {
        // Both textures use viewport positions and pixel insets. The shelf at y 0.2 is 40 pixels
        // tall.
        Make("Shelf", g => { g.tag = "Attach"; g.transform.position = new Vector3(0.5f, 0.2f, 0); g.transform.localScale = Vector3.zero; g.GetComponent<GUITexture>().pixelInset = new Rect(-100, -20, 200, 40); }, typeof(GUITexture));
        var box = Make("Box", g => { g.transform.position = new Vector3(0.5f, 0.9f, 0); g.transform.localScale = Vector3.zero; g.GetComponent<GUITexture>().pixelInset = new Rect(-10, -10, 20, 20); g.GetComponent<Button2D>().isDragable = true; }, typeof(GUITexture), typeof(Button2D), typeof(FallingGuiTexture));
        Seconds(0.5f);
        Assert.True(box.transform.position.y < 0.9f);
        Seconds(1.5f);
        // The box must land within 20 pixels of the shelf's centre, with 20/768 turning pixels
        // into viewport units for a 768-pixel height.
        Assert.InRange(box.transform.position.y, 0.2f - 20f / 768, 0.2f + 20f / 768);
        Assert.Equal("Attach", box.tag);
        // On landing, the box takes the Attach tag, cannot be dragged, and its falling component
        // turns off.
        Assert.False(box.GetComponent<Button2D>().isDragable);
        Assert.False(box.GetComponent<FallingGuiTexture>().enabled);
        Assert.True(FallingGuiTexture.Intersect(new Rect(0, 0, 2, 2), new Rect(1, 1, 2, 2)));
        // Rectangles that only share the edge x = 1 do not count as intersecting.
        Assert.False(FallingGuiTexture.Intersect(new Rect(0, 0, 1, 1), new Rect(1, 0, 1, 1)));
    }

    [Fact]
    public void ShadowTextCopiesItsParentAndTalkBubblesTellTheirLinesInTurn()
    {
        var title = Make("Title", g => g.GetComponent<GUIText>().text = "Level 1", typeof(GUIText));
        var shadow = Make("Shadow", g => g.transform.parent = title.transform, typeof(GUIText), typeof(ShadowText));
        var label = Make("Label", g => g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null), typeof(TextMesh));
        var labelShadow = Make("LabelShadow", g => { g.transform.parent = label.transform; g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); }, typeof(TextMesh), typeof(ShadowText));
        var lost = Make("Lost", null, typeof(GUIText), typeof(ShadowText));
        title.GetComponent<GUIText>().text = "Level 2";
        label.GetComponent<TextMesh>().text = "Go!";
        Frames(1);
        // The shadow copies its parent's text in the same frame the parent changes.
        Assert.Equal("Level 2", shadow.GetComponent<GUIText>().text);
        Assert.Equal("Go!", labelShadow.GetComponent<TextMesh>().text);
        // A TextMesh shadow also has its material turned black.
        Assert.Equal(Color.black, labelShadow.GetComponent<Renderer>().material.color);
        // A shadow with no parent switches itself off and logs an error.
        Assert.False(lost.activeSelf);
        Assert.Contains(errors, e => e.Contains("ShadowText for object Lost"));

        var bubble = Make("Bubble", g =>
        {
            Make("BubbleText", t => t.transform.parent = g.transform, typeof(TextMesh));
            var b = g.AddComponent<TalkBubble>();
            b.textArray = new[] { "Welcome to the best hot dog stand in town", "Bye" };
            b.textWrapLimit = 20;
            b.textDisplayDuration = 1;
        });
        var said = bubble.transform.Find("BubbleText").GetComponent<TextMesh>();
        Frames(1);
        // With a wrap limit of 20, "\r\n" is added where a line would pass 20 characters. Each
        // word keeps a trailing space, so the text ends with a space.
        Assert.Equal("Welcome to the best \r\nhot dog stand in \r\ntown ", said.text);
        Assert.Equal(Color.black, said.color);
        Seconds(1.5f);
        // With a display time of 1, the next line shows by 1.5 seconds.
        Assert.Equal("Bye ", said.text);
        Seconds(1);
        // After the last line, the bubble goes back to the first.
        Assert.StartsWith("Welcome", said.text);
    }

    // ---- C19: Utilities, CsvParser, XmlFileManager, GameOverlayManager statics, ShareTest ----

    [Fact]
    public void UtilitiesParseWrapTrimAndMeasure()
    {
        // A six-digit hex colour is read with full alpha.
        Assert.Equal(new Color32(255, 128, 0, 255), (Color32)AltaNix.Utilities.ParseColor("#FF8000"));
        // With eight digits, the last two set alpha: 0x80 gives 128.
        Assert.Equal(128, ((Color32)AltaNix.Utilities.ParseColor("0xFF000080")).a);
        // "one two " fills the limit of 8, so the break comes before "three".
        Assert.Equal("one two \r\nthree ", AltaNix.Utilities.WrapText("one two three", 8));
        // The angle is signed, so turning from forward to left gives -90.
        Assert.Equal(-90, AltaNix.Utilities.GetAngle(Vector3.forward, Vector3.left), 3);
        AltaNix.Utilities.PlayerPrefsSetVector3("Spot", new Vector3(1, 2, 3));
        Assert.Equal(new Vector3(1, 2, 3), AltaNix.Utilities.PlayerPrefsGetVector3("Spot"));
        var shuffled = Enumerable.Range(0, 20).ToArray();
        AltaNix.Utilities.RandomizeArray(shuffled);
        // Shuffling must keep exactly the same twenty values.
        Assert.Equal(Enumerable.Range(0, 20), shuffled.OrderBy(i => i));
        var root = Make("Root");
        var deep = Make("Deep", g => g.transform.parent = Make("Middle", m => m.transform.parent = root.transform).transform);
        // The search goes below direct children, through Middle to Deep.
        Assert.Same(deep.transform, AltaNix.Utilities.FindRecursive(root.transform, "Deep"));
        var camera = MakeCamera(new Vector3(0, 10, -10));
        camera.transform.eulerAngles = new Vector3(45, 0, 0);
        // From the near plane, where the camera's rays start.
        Assert.Equal(10 * Mathf.Sqrt(2) - camera.nearClipPlane, AltaNix.Utilities.GetDistanceToPointOnXYPlane(camera, new Vector3(Screen.width / 2, Screen.height / 2, 0)), 3);
        // The point is taken on the z = 0 plane.
        Assert.Equal(0, AltaNix.Utilities.GetScreenPointOnXYPlane(camera, new Vector3(Screen.width / 2, Screen.height / 2, 0)).z, 3);
    }

    [Fact]
    public void TrimmedTextEndsInDotsWithNoSpaceBeforeThem()
    {
        var sign = Make("Sign", g => { g.AddComponent<MeshRenderer>(); g.GetComponent<TextMesh>().characterSize = 1; g.GetComponent<TextMesh>().fontSize = 10; }, typeof(TextMesh)).GetComponent<TextMesh>();
        // Ten characters at 0.6 each: 6 units wide, 1.67 a unit.
        sign.text = "Hello town";
        AltaNix.Utilities.TrimTextMeshToLength(sign, 3);
        // At 1.67 characters a unit, a width of 3 fits 5 characters, so "Hello" is kept and dots
        // are added.
        Assert.Equal("Hello...", sign.text);
        sign.text = "Hello town";
        AltaNix.Utilities.TrimTextMeshToLength(sign, 3.7f);
        // A width of 3.7 fits 6 characters, but the space at the cut is dropped before the dots.
        Assert.Equal("Hello...", sign.text);
        sign.text = "Hi";
        AltaNix.Utilities.TrimTextMeshToLength(sign, 3);
        // Text that already fits is left as it is.
        Assert.Equal("Hi", sign.text);
    }

    [Fact]
    public void CsvRowsAndXmlFilesAreReadAsWritten()
    {
        var csv = new CsvParser();
        csv.ScanNextLine("name,cost,notes");
        // An open quote carries the field onto the next line, and the comma inside quotes is kept.
        csv.ScanNextLine("Hot Dog Stand,4,\"cheap, and");
        csv.ScanNextLine("quick\"");
        Assert.Equal(new[] { "name", "cost", "notes" }, csv.Entries[0]);
        // The two lines join with "\n" into one field, so there are two rows, not three.
        Assert.Equal(new[] { "Hot Dog Stand", "4", "cheap, and\nquick" }, csv.Entries[1]);
        Assert.Equal(2, csv.Entries.Count);

        var doc = XmlFileManager.LoadXmlResource("Data/Tips");
        var text = System.Xml.Linq.XDocument.Parse(doc.OuterXml);
        Assert.Equal(2, XmlFileManager.GetNodeCount(text, string.Empty, "tip"));
        // Index 1 is the second tip. Platform newlines are turned into "\n" before comparing.
        Assert.Equal("Managers run your businesses for you while you are away from the \ngame, so hire them early. \n", XmlFileManager.GetNodeAsString(text, string.Empty, "tip", 1).Replace(System.Environment.NewLine, "\n"));
        // A missing resource gives null and logs an error.
        Assert.Null(XmlFileManager.LoadXmlResource("Data/Missing"));
        Assert.Contains(errors, e => e.Contains("'Data/Missing' not found"));
        var node = XmlFileManager.GetNodeFromVector3(doc, "spot", new Vector3(1.5f, -2, 3));
        Assert.Equal(new Vector3(1.5f, -2, 3), XmlFileManager.GetVector3FromNode(node));
        // The vector node reads back the same from either XmlNode or XElement.
        Assert.Equal(new Vector3(1.5f, -2, 3), XmlFileManager.GetVector3FromNode(System.Xml.Linq.XElement.Parse(node.OuterXml)));
        // A node with only two numbers reads as Vector3.zero.
        Assert.Equal(Vector3.zero, XmlFileManager.GetVector3FromNode(System.Xml.Linq.XElement.Parse("<spot>1 2</spot>")));
    }

    [Fact]
    public void OverlayStaticsFillTheIntroAndTheShareReadoutCountsShares()
    {
        // The overlay children are made with the names the manager and the asserts below look up.
        var intro = Make("LevelIntroOverlay", g =>
        {
            g.AddComponent<MoveTo>();
            Make("GoButton", b => b.transform.parent = g.transform, typeof(GUITexture), typeof(Button2D));
            Make("IntroTitleText", t => t.transform.parent = g.transform, typeof(GUIText));
            Make("LevelObjectiveText", t => { t.transform.parent = g.transform; t.GetComponent<GUIText>().text = "Sell"; }, typeof(GUIText));
            Make("HighlightQuad", q => { q.transform.parent = g.transform; q.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); });
            Make("DialogCharacter", c => { c.transform.parent = g.transform; c.transform.localPosition = new Vector3(-3, 1, 0); });
        });
        Make("LevelWinOverlay", g => g.AddComponent<MoveTo>());
        Make("LevelLoseOverlay", g => g.AddComponent<MoveTo>());
        Make("Overlays", null, typeof(GameOverlayManager));
        // When the manager is created, the intro is running and the win overlay is hidden.
        Assert.True(GameOverlayManager.isIntroSequenceRunning);
        Assert.False(GameOverlayManager.winOverlay.activeSelf);
        var star = new Texture2D(1, 1);
        var chef = Make("Chef");
        // An empty objective keeps the existing "Sell" text. The chef is moved under the intro at
        // the old character's local position.
        GameOverlayManager.SetIntroOverlayAttributes("Day 1", string.Empty, star, chef);
        Assert.Equal("Day 1", intro.transform.Find("IntroTitleText").GetComponent<GUIText>().text);
        Assert.Equal("Sell", intro.transform.Find("LevelObjectiveText").GetComponent<GUIText>().text);
        Assert.Same(star, intro.transform.Find("HighlightQuad").GetComponent<Renderer>().material.mainTexture);
        Assert.Same(intro.transform, chef.transform.parent);
        Assert.Equal(new Vector3(-3, 1, 0), chef.transform.position);
        Frames(1);
        // After a frame, the chef is the intro's DialogCharacter.
        Assert.Same(chef.transform, intro.transform.Find("DialogCharacter"));
        // With no earlier character the new one stays.
        UnityEngine.Object.Destroy(chef);
        Frames(1);
        var cook = Make("Cook");
        // With the chef destroyed, there is no earlier character to replace, and a null texture is
        // accepted.
        GameOverlayManager.SetIntroOverlayAttributes("Day 2", string.Empty, null, cook);
        Frames(1);
        Assert.Same(cook.transform, intro.transform.Find("DialogCharacter"));

        // Career earnings of 4e12 less session earnings of 3e12 leave 1e12 from before the
        // session.
        var readout = Make("Shares", g => { var s = g.GetComponent<ShareTest>(); s.careerEarnings = 4e12; s.sessionEarnings = 3e12; }, typeof(TextMesh), typeof(ShareTest));
        Frames(1);
        // The gained shares are the investors for all earnings minus the investors for the 1e12
        // earned before the session.
        Assert.Equal("Career shares: " + CapUtility.NumberToNamedString(CapUtility.InvestorsForAmount(4e12)) + "\nGained on reset shares: "
            + CapUtility.NumberToNamedString(CapUtility.InvestorsForAmount(4e12) - CapUtility.InvestorsForAmount(1e12)), readout.GetComponent<TextMesh>().text);
    }
}
