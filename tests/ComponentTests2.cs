/*
 * Builds small scenes from Make, Painted and MakeCamera and drives them with simulated mouse,
 * wheel, touch and clock input through Engine. It then reads back positions, colours, drawn GUI
 * lines and audio state. Press and Release each step one frame, so components see the change
 * before the next assertion. GUI output is checked by parsing the text lines Engine records for
 * each draw, which Y and Drawn pick apart. A few tests run inside the main scene and use the
 * game's own overlay list; the rest stand alone.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Internal;
using Xunit;

/// <summary>Lists, spinners, scrolling text, colours, fades and flashes, bars, movers, toggles and sounds, the fps counter.</summary>
public class ComponentTests2 : World
{
    /// <summary>
    /// The z from WorldToScreenPoint is a depth in world units, so it is dropped to give a plain
    /// screen position for the mouse.
    /// </summary>
    static Vector3 ScreenOf(Vector3 world)
    {
        var point = Camera.main.WorldToScreenPoint(world);
        return new Vector3(point.x, point.y, 0);
    }

    /// <summary>
    /// Moves first and then presses, so the press begins at the given point, and one frame is run
    /// so components see it.
    /// </summary>
    void Press(Vector3 screen)
    {
        Engine.MoveMouse(screen);
        Engine.MouseButton(0, true);
        Frames(1);
    }

    void Release()
    {
        Engine.MouseButton(0, false);
        Frames(1);
    }

    // ---- C5: ScrollingList and ScrollbarWithEvents ----

    [Fact]
    public void TheOverlayListScrollsByDragWheelAndScrollbarAndTakesItemTaps()
    {
        StartMain();
        Do("tap UpgradesButton");
        var list = CapGameManager.instance.genericOverlay.GetComponent<GenericOverlay>().scrollingList;
        var first = list.scrollingItems[0].transform;
        var top = first.position.y;
        // A drag up of a tenth of the screen carries the list up; it runs on a little once let go.
        var grab = ScreenOf(first.position + new Vector3(-5, 0, 0));
        Press(grab);
        // Five steps of a fiftieth of the screen height add up to a tenth of it.
        for (var i = 1; i <= 5; i++)
        {
            Engine.MoveMouse(grab + new Vector3(0, Screen.height / 50f * i, 0));
            Frames(1);
        }
        Release();
        var dragged = first.position.y - top;
        // The lower bound takes the view as 12 world units tall, so a tenth is 1.2. The list must
        // have moved at least 90 per cent of that less a hundredth, and no more than 2.
        Assert.InRange(dragged, 0.9f * 0.1f * 12 - 0.01f, 2);
        Seconds(2);
        Assert.True(first.position.y - top > dragged);
        // A press that moved is a scroll, so no item is named as tapped.
        Assert.Null(list.tappedItem);

        // The wheel stops the run at the top, and moves one item a notch.
        Engine.Axis("Mouse ScrollWheel", 5);
        Frames(2);
        Assert.Equal(top, first.position.y, 3);
        // A scrollbar value of 1 stands for the top of the list.
        Assert.Equal(1, CapGameManager.instance.overlayScrollBar.value);
        Engine.Axis("Mouse ScrollWheel", -0.1f);
        Frames(2);
        // A negative wheel notch moves the list up by exactly one spacing.
        Assert.Equal(top + list.spacing, first.position.y, 3);

        // The scrollbar: while held (the event system's pointer down), its value drives the list.
        var scrollbar = (ScrollbarWithEvents)CapGameManager.instance.overlayScrollBar;
        // The pointer-down call marks the bar as held, which is what lets its value drive the
        // list.
        scrollbar.OnPointerDown(new PointerEventData());
        scrollbar.value = 0;
        Frames(2);
        // A value of 0 is the bottom end: every item but one has moved above the top, so the first
        // item sits count minus one spacings up.
        Assert.Equal(top + (list.scrollingItems.Count - 1) * list.spacing, first.position.y, 3);
        scrollbar.OnPointerUp(new PointerEventData());
        Engine.Axis("Mouse ScrollWheel", 0.1f);
        Frames(2);
        // After the release the wheel drives the bar again. One notch up from the bottom gives
        // 1/19, one step of 19, which fits 20 items.
        Assert.Equal(1 / 19f, scrollbar.value, 3);

        // A tap on an item names it for the frame after the release.
        Engine.Axis("Mouse ScrollWheel", 5);
        Frames(2);
        var third = list.scrollingItems[2].transform;
        Press(ScreenOf(third.position + new Vector3(-5, 0, 0)));
        Release();
        // The item and its index are both given for the frame after the release.
        Assert.Same(third.gameObject, list.tappedItem);
        Assert.Equal(2, list.tappedItemIndex);
        Frames(1);
        // One frame later the tap is cleared, so a listener has only that frame to see it.
        Assert.Null(list.tappedItem);
        Assert.Empty(errors);
    }

    /// <summary>A list 5 high (top at y 2.5), items one apart, under an orthographic camera.</summary>
    ScrollingList MakeList(int items)
    {
        MakeCamera(new Vector3(0, 0, -10), true);
        // The list creates a copy of this prefab as its "more to see" label, found later by its
        // "(Clone)" name.
        Engine.RegisterPrefab("ScrollForMoreLabel", () => new GameObject("ScrollForMoreLabel"));
        // The 8 by 5 collider centred at the origin is the list's area, so its top is at y 2.5 and
        // its bottom at -2.5.
        var list = Make("List", g => g.GetComponent<BoxCollider>().size = new Vector3(8, 5, 0.1f), typeof(BoxCollider), typeof(ScrollingList)).GetComponent<ScrollingList>();
        list.spacing = 1;
        list.scrollingItems = new System.Collections.Generic.List<GameObject>();
        // Items go in through Add, and two frames let the list lay them out and hide the ones
        // outside.
        for (var i = 0; i < items; i++) list.Add(Make("Item " + i));
        Frames(2);
        return list;
    }

    [Fact]
    public void ListItemsAreLaidOutFromTheTopAndHiddenOutsideIt()
    {
        var list = MakeList(8);
        var label = list.transform.Find("ScrollForMoreLabel(Clone)").gameObject;
        // The first item sits half a spacing below the top at 2, and each next one a spacing
        // lower.
        Assert.Equal(new[] { 2f, 1, 0, -1, -2, -3 }, list.scrollingItems.Take(6).Select(i => i.transform.position.y));
        // Item 5 is too near the bottom (within half a spacing), so it hides, and the label shows there is more.
        Assert.Equal(new[] { true, true, true, true, true, false, false, false }, list.scrollingItems.Select(i => i.activeSelf));
        Assert.True(label.activeSelf);
        // Moving one item puts item 0 at 3, above the top, so it hides; item 5 comes up to -2 and
        // shows.
        list.MoveByItemCount(1);
        Frames(1);
        Assert.False(list.scrollingItems[0].activeSelf, "off the top");
        Assert.True(list.scrollingItems[5].activeSelf);
        // A move far past the end stops with the last item at the top row of 2, where it is the
        // only one shown. The label hides as there is nothing more below.
        list.MoveByItemCount(100);
        Frames(1);
        Assert.Equal(2, list.scrollingItems[7].transform.position.y);
        Assert.Equal(new[] { 7 }, Enumerable.Range(0, 8).Where(i => list.scrollingItems[i].activeSelf));
        Assert.False(label.activeSelf);
        // A move far the other way stops with the first item back at the top.
        list.MoveByItemCount(-100);
        Frames(1);
        Assert.Equal(2, list.scrollingItems[0].transform.position.y);
        // A list of one can't scroll.
        list.Clear();
        list.Add(Make("Only"));
        Engine.Axis("Mouse ScrollWheel", -0.1f);
        Frames(1);
        Assert.Equal(2, list.scrollingItems[0].transform.position.y);
    }

    [Fact]
    public void ListTapsAreNamedOnlyForPressesThatStartOnTheListAndDoNotMove()
    {
        var list = MakeList(4);
        // y 0.2 is within half a spacing of item 2 at 0, so that item is held during the press and
        // named on release.
        Press(ScreenOf(new Vector3(0, 0.2f, 0)));
        Assert.Same(list.scrollingItems[2], list.heldItem);
        Release();
        Assert.Equal(2, list.tappedItemIndex);
        // A press that starts off the list, then slides onto it, is not the list's.
        Frames(1);
        // y 4 is above the list's top of 2.5, so the press starts off the list; sliding down onto
        // item 1 does not make the list take it.
        Press(ScreenOf(new Vector3(0, 4, 0)));
        Engine.MoveMouse(ScreenOf(new Vector3(0, 1, 0)));
        Frames(1);
        Assert.Null(list.heldItem);
        Release();
        Assert.Null(list.tappedItem);
        // A press that drags is a scroll, not a tap.
        Press(ScreenOf(new Vector3(0, 1.5f, 0)));
        Engine.MoveMouse(ScreenOf(new Vector3(0, 2, 0)));
        Frames(1);
        Release();
        Assert.Null(list.tappedItem);
    }

    // ---- C6: ScrollingNumberSelection ----

    ScrollingNumberSelection MakeSpinner(int min, int max, int value)
    {
        MakeCamera(new Vector3(0, 0, -10), true);
        // The template digit is a TextMesh with its own renderer and material, parked at y 100
        // away from the spinner. Shown only walks the spinner's own children, so the template is
        // never counted.
        var template = Make("Digit", g => { g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); }, typeof(TextMesh));
        template.transform.position = new Vector3(0, 100, 0);
        return Make("Spinner", g =>
        {
            var s = g.GetComponent<ScrollingNumberSelection>();
            s.numberText = template.GetComponent<TextMesh>();
            s.min = min;
            s.max = max;
            s.value = value;
        }, typeof(BoxCollider), typeof(ScrollingNumberSelection)).GetComponent<ScrollingNumberSelection>();
    }

    static System.Collections.Generic.IEnumerable<Transform> Below(Transform t)
    {
        // Walks every descendant depth first, each child followed by its own subtree; the
        // transform itself is not included.
        return t.Cast<Transform>().SelectMany(c => new[] { c }.Concat(Below(c)));
    }

    static string[] Shown(ScrollingNumberSelection spinner)
    {
        // Lists the text of every TextMesh under the spinner from the highest on screen to the
        // lowest.
        return Below(spinner.transform).Select(t => t.GetComponent<TextMesh>()).Where(t => t != null).OrderByDescending(t => t.transform.position.y).Select(t => t.text).ToArray();
    }

    [Fact]
    public void TheSpinnerTurnsByDragAndShowsItsNeighbours()
    {
        var spinner = MakeSpinner(0, 9, 5);
        Frames(1);
        // Five numbers show, the value in the middle with two neighbours each side, and after a
        // frame the collider stands 3 tall.
        Assert.Equal(new[] { "3", "4", "5", "6", "7" }, Shown(spinner));
        Assert.Equal(3, spinner.GetComponent<BoxCollider>().size.y);
        // Dragging up brings the higher numbers to the middle, one and a half numbers for each number's height.
        Press(ScreenOf(Vector3.zero));
        for (var i = 1; i <= 10; i++)
        {
            Engine.MoveMouse(ScreenOf(new Vector3(0, 0.2f * i, 0)));
            Frames(1);
        }
        Frames(15);
        Release();
        Seconds(3);
        Assert.Equal(8, spinner.value);
        Assert.Equal(spinner.value.ToString(), Shown(spinner)[2]);
        // Once settled, the spinner's first child text sits at local y 0, so no part of a step is
        // left over.
        Assert.Equal(0, spinner.transform.GetChild(0).GetComponent<TextMesh>().transform.localPosition.y, 2);
    }

    [Fact]
    public void TheSpinnerFadesItsNeighboursByTheirDistanceInNumbers()
    {
        var spinner = MakeSpinner(0, 9, 5);
        // With a collider half a unit tall, the alphas show a fall of a half per number of
        // distance: 1 in the middle, 0.5 next to it, 0 two away.
        spinner.GetComponent<BoxCollider>().size = new Vector3(1, 0.5f, 1);
        Frames(1);
        var texts = Below(spinner.transform).Select(t => t.GetComponent<TextMesh>()).Where(t => t != null).OrderByDescending(t => t.transform.position.y);
        Assert.Equal(new[] { 0, 0.5, 1, 0.5, 0 }, texts.Select(t => System.Math.Round(t.GetComponent<Renderer>().material.color.a, 2)));
    }

    [Fact]
    public void TheSpinnerWrapsAroundItsEnds()
    {
        var spinner = MakeSpinner(1, 12, 12);
        Frames(1);
        // In a range of 1 to 12, the neighbours of 12 continue with 1 and 2, and the neighbours of
        // 1 go back to 11 and 12.
        Assert.Equal(new[] { "10", "11", "12", "1", "2" }, Shown(spinner));
        spinner.value = 1;
        Frames(1);
        Assert.Equal(new[] { "11", "12", "1", "2", "3" }, Shown(spinner));
        // Dragging down past 1 gives 12.
        Press(ScreenOf(Vector3.zero));
        // Half a unit down is three quarters of a number, enough to step once below 1, which wraps
        // to 12.
        Engine.MoveMouse(ScreenOf(new Vector3(0, -0.5f, 0)));
        Frames(15);
        Release();
        Seconds(2);
        Assert.Equal(12, spinner.value);
    }

    // ---- C7: ScrollingText ----

    [Fact]
    public void ScrollingTextRollsItsLinesAcrossTheScreenAndStartsOver()
    {
        Make("Credits", g =>
        {
            var s = g.GetComponent<ScrollingText>();
            // Two blocks 400 pixels apart scroll vertically at 400 pixels a second, with colour
            // cycling off so only positions change.
            s.textArray = new[] { "Made by", "The Studio" };
            s.scrollMode = ScrollingText.ScrollMode.Vertical;
            s.spaceBetweenTextBlocks = 400;
            s.speed = 400;
            s.location = 0.5f;
            s.cycleColor = false;
        }, typeof(ScrollingText));
        Frames(1);
        // Both lines start below the screen.
        Assert.True(Y(Engine.guiDrawn.First(d => d.Contains("Made by"))) > Screen.height);
        Seconds(2.5f);
        Assert.Contains(Engine.guiDrawn, d => d.StartsWith("label \"Made by\""));
        var y = Y(Engine.guiDrawn.First(d => d.Contains("Made by")));
        Assert.True(y > 0 && y < Screen.height, "on screen at " + y);
        Assert.True(Y(Engine.guiDrawn.First(d => d.Contains("The Studio"))) > y, "the second line follows below");
        Frames(1);
        // A single frame later the line's y is smaller, since y is measured from the top of the
        // screen.
        Assert.True(Y(Engine.guiDrawn.First(d => d.Contains("Made by"))) < y, "rolling up");
        // After both blocks and two more spacings it starts over.
        Seconds(1.5f);
        Assert.True(Y(Engine.guiDrawn.First(d => d.Contains("Made by"))) > Screen.height);
    }

    static float Y(string drawn)
    {
        // Takes the text after " at (", drops the closing bracket and splits on commas; the second
        // field is y. Invariant culture keeps a dot as the decimal sign whatever the machine's
        // locale.
        var parts = drawn.Substring(drawn.IndexOf(" at (") + 5).TrimEnd(')').Split(',');
        return float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    // ---- C8: colours, fades and flashes ----

    static GameObject Painted(string name, params string[] materials)
    {
        // Each name becomes one material with no shader. The names matter because colour sets from
        // a data file pick materials by name.
        return Make(name, g => g.AddComponent<MeshRenderer>().sharedMaterials = materials.Select(m => new Material((Shader)null) { name = m }).ToArray());
    }

    /// <summary>
    /// Uses the renderer's materials, which are the object's own instances, so a colour set on one
    /// object does not show up as another's.
    /// </summary>
    static Color ColorOf(GameObject go, int material = 0) { return go.GetComponent<Renderer>().materials[material].color; }

    [Fact]
    public void ColourSwitchersAndRandomizersColourAnObjectAndItsChildren()
    {
        var house = Painted("House", "Wall");
        var roof = Painted("Roof", "Tiles");
        roof.transform.parent = house.transform;
        var sign = Make("Sign", null, typeof(GUITexture));
        sign.transform.parent = house.transform;
        var texture = new Texture2D(1, 1) { name = "Brick" };
        var switcher = house.AddComponent<ColorSwitcher>();
        // The set has three colours and two textures, the first texture slot empty. Index 1 gives
        // green and the Brick texture to the object, its painted child and its screen-texture
        // child.
        switcher.colorSwitchSets = new[] { new ColorSwitcher.ColorSwitchSet { colorArray = new[] { Color.red, Color.green, Color.blue }, textureArray = new Texture[] { null, texture } } };
        switcher.SwitchColor(1);
        Assert.Equal(Color.green, ColorOf(house));
        Assert.Equal(Color.green, ColorOf(roof));
        Assert.Equal(Color.green, sign.GetComponent<GUITexture>().color);
        Assert.Same(texture, roof.GetComponent<Renderer>().material.mainTexture);
        // Two steps from index 1 go to 2 and then wrap to 0, giving red again.
        switcher.Increment();
        switcher.Increment();
        Assert.Equal(0, switcher.currentColorIndex);
        Assert.Equal(Color.red, ColorOf(roof));

        // Chosen at start: a forced index, a random one from the set, a random bright colour, a random colour of an array.
        var forced = Painted("Forced", "Wall");
        var forcedSwitcher = forced.AddComponent<ColorSwitcher>();
        forcedSwitcher.colorSwitchSets = switcher.colorSwitchSets;
        // Forcing index 2 at start picks blue without any call.
        forcedSwitcher.forceColorIndexAtStart = 2;
        var random = Painted("Random", "Wall");
        var randomSwitcher = random.AddComponent<ColorSwitcher>();
        randomSwitcher.colorSwitchSets = switcher.colorSwitchSets;
        randomSwitcher.randomizeColorAtStart = true;
        var bright = Painted("Bright", "Wall");
        bright.AddComponent<ColorRandomizer>();
        var car = Painted("Car", "Body");
        var wheel = Painted("Wheel", "Rubber");
        wheel.transform.parent = car.transform;
        var paint = car.AddComponent<RandomColorFromArray>();
        paint.colorArray = new[] { Color.yellow, Color.cyan };
        paint.recurse = true;
        Frames(1);
        Assert.Equal(Color.blue, ColorOf(forced));
        Assert.Contains(ColorOf(random), new[] { Color.red, Color.green, Color.blue });
        var c = ColorOf(bright);
        // The bright colour's red, green and blue form a vector of length 1.
        Assert.Equal(1, new Vector3(c.r, c.g, c.b).magnitude, 3);
        Assert.Contains(ColorOf(car), new[] { Color.yellow, Color.cyan });
        // With recurse on, the wheel gets the same randomly picked colour as the car.
        Assert.Equal(ColorOf(car), ColorOf(wheel));
    }

    [Fact]
    public void ColourSetsComeFromADataFileAndColourOnlyTheMaterialsItNames()
    {
        var house = Painted("House", "Wall", "Window Glass", "Door");
        var switcher = house.AddComponent<ColorSwitcher>();
        switcher.dataFile = "ColorSets/HouseColors";
        switcher.forceColorIndexAtStart = 1;
        Frames(1);
        // Index 1 colours the first two materials green and leaves the third white, as the file's
        // set names only those two.
        Assert.Equal(new Color(0, 1, 0), ColorOf(house, 0));
        Assert.Equal(new Color(0, 1, 0), ColorOf(house, 1));
        Assert.Equal(Color.white, ColorOf(house, 2));
        switcher.SwitchColor(0);
        Assert.Equal(new Color(1, 0, 0), ColorOf(house, 1));
        // A colour line that isn't one logs an error and gives white.
        switcher.SwitchColor(3);
        Assert.Equal(Color.white, ColorOf(house, 0));
        Assert.Contains(errors, e => e.Contains("parse color error: sky blue"));
        // The file's set has no textures; the next colour wraps round to the first.
        switcher.Increment();
        // One step on from index 3 wraps to 0, so the file's set holds four colours.
        Assert.Equal(0, switcher.currentColorIndex);
    }

    [Fact]
    public void FadesAndFlashesChangeAlphaOverTime()
    {
        MakeCamera(new Vector3(0, 0, -10), true);
        var label = Make("Label", g =>
        {
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var fade = g.AddComponent<Fade>();
            // The label goes from white to clear between the first and third second, then destroys
            // itself.
            fade.StartTime = 1;
            fade.EndTime = 3;
            fade.StartColor = Color.white;
            fade.EndColor = Color.clear;
            fade.destroyOnFadeComplete = true;
        }, typeof(TextMesh));
        var beacon = Painted("Beacon", "Light");
        beacon.AddComponent<Flash>();
        var title = Make("Title", g => g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null), typeof(TextMesh), typeof(FlashText));
        Seconds(1);
        // The beacon's two-second flash is at full alpha half way through, then fades out.
        Assert.Equal(1, ColorOf(beacon).a, 1);
        Seconds(0.5f);
        Assert.Equal(0.5f, ColorOf(beacon).a, 1);
        Assert.Equal(0.5f, title.GetComponent<Renderer>().material.color.a, 1);
        Seconds(0.5f);
        Assert.Equal(0, ColorOf(beacon).a, 1);
        // Two seconds in, the label's fade is half done, so alpha is 0.5.
        Assert.Equal(0.5f, label.GetComponent<TextMesh>().color.a, 1);
        Seconds(1.5f);
        // Three and a half seconds in, the fade has ended and the object has been destroyed.
        Assert.True(label == null, "faded and gone");

        // A fade over a parent with no renderer swaps its children's shaders and gives each its own back;
        // with fadeChildren off they are left alone.
        var glass = Shader.Find("Glass");
        // The sign has no renderer of its own, so the fade has only its child pane to work on. It
        // ends after one second.
        var sign = Make("Sign", g => { var f = g.AddComponent<Fade>(); f.fadeShader = Shader.Find("Fade"); f.StartColor = Color.white; f.EndColor = Color.clear; f.EndTime = 1; });
        var pane = Painted("Pane", "Glass");
        pane.GetComponent<Renderer>().material.shader = glass;
        pane.transform.parent = sign.transform;
        Seconds(0.5f);
        // Halfway through, the pane has been switched to the fade shader.
        Assert.Equal("Fade", pane.GetComponent<Renderer>().material.shader.name);
        sign.GetComponent<Fade>().ResetAndStart();
        // ResetAndStart gives the pane its own Glass shader back.
        Assert.Same(glass, pane.GetComponent<Renderer>().material.shader);
        sign.GetComponent<Fade>().fadeChildren = false;
        Seconds(1.5f);
        Assert.Same(glass, pane.GetComponent<Renderer>().material.shader);
        // With fadeChildren off for the rest of the run, the pane keeps its shader and stays
        // white.
        Assert.Equal(Color.white, ColorOf(pane));

        // A slide up on the dimmer's pad lightens the target's tint, down to none; a slide down darkens it to half.
        var lamp = Painted("Lamp", "Glow");
        // The target's tint starts at an alpha of 0.25, which is the dimming value the slide
        // starts from.
        lamp.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1, 1, 1, 0.25f));
        var pad = Make("Pad", g => { g.GetComponent<BoxCollider>().size = new Vector3(2, 10, 1); g.GetComponent<FadeOnSlide>().targetObject = lamp; }, typeof(BoxCollider), typeof(ButtonIn3D), typeof(FadeOnSlide));
        Frames(1);
        Press(ScreenOf(Vector3.zero));
        Engine.MoveMouse(ScreenOf(new Vector3(0, 1, 0)));
        Frames(1);
        // One unit up lowers the value by 76.8 / 384 = 0.2, from 0.25 to 0.05.
        Assert.Equal(0.25f - 76.8f / 384, pad.GetComponent<FadeOnSlide>().GetDimmingValue(), 3);
        Engine.MoveMouse(ScreenOf(new Vector3(0, 4, 0)));
        Frames(1);
        // Four units up would pass below zero, so the value holds at 0.
        Assert.Equal(0, pad.GetComponent<FadeOnSlide>().GetDimmingValue());
        Engine.MoveMouse(ScreenOf(new Vector3(0, -4, 0)));
        Frames(1);
        // Four units down would go past half, so the value holds at 0.5.
        Assert.Equal(0.5f, pad.GetComponent<FadeOnSlide>().GetDimmingValue());
        Release();
        Assert.Empty(errors);
    }

    [Fact]
    public void FlashPulsesAScreenTextureThatHasNoRenderer()
    {
        // With softFade off, the badge's alpha is 1 half a second in and 0 a second later. No
        // renderer is needed and no error is logged.
        var badge = Make("Badge", g => { g.GetComponent<GUITexture>().color = new Color(1, 1, 1, 0.5f); g.AddComponent<Flash>().softFade = false; }, typeof(GUITexture));
        Seconds(0.5f);
        Assert.Equal(1, badge.GetComponent<GUITexture>().color.a);
        Seconds(1);
        Assert.Equal(0, badge.GetComponent<GUITexture>().color.a);
        Assert.Empty(errors);
    }

    // ---- C9: EnergyBar and GuiLinearIndicator ----

    [Fact]
    public void EnergyBarsShowTheirLevelByTextureOffsetOrMesh()
    {
        var simple = Painted("Health", "Bar");
        // The simple bar moves its texture offset: a quarter shown gives an offset of 1 - 0.25 =
        // 0.75 in y.
        simple.AddComponent<EnergyBar>().percentageToDraw = 0.25f;
        var meshed = Painted("Fuel", "Bar");
        meshed.AddComponent<MeshFilter>().mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };
        var fuel = meshed.AddComponent<EnergyBar>();
        fuel.useSimpleMode = false;
        // The mesh bar lowers each uv y by the share shown: 1.5 is held to 1, so 0 and 1 become -1
        // and 0, and 0.4 makes them -0.4 and 0.6.
        fuel.percentageToDraw = 1.5f;
        Frames(1);
        Assert.Equal(new Vector2(0, 0.75f), simple.GetComponent<Renderer>().material.GetTextureOffset("_MainTex"));
        Assert.Equal(new[] { -1f, 0, -1, 0 }, meshed.GetComponent<MeshFilter>().mesh.uv.Select(uv => uv.y));
        fuel.percentageToDraw = 0.4f;
        Frames(1);
        Assert.Equal(new[] { -0.4f, 0.6f, -0.4f, 0.6f }, meshed.GetComponent<MeshFilter>().mesh.uv.Select(uv => uv.y));
    }

    /// <summary>The one texture drawn this frame: x, y, width, height on the screen (top left origin).</summary>
    static float[] Drawn()
    {
        // Single throws unless exactly one texture line was drawn this frame.
        var drawn = Engine.guiDrawn.Single(d => d.StartsWith("texture"));
        return drawn.Substring(drawn.IndexOf(" at (") + 5).TrimEnd(')').Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void TheScreenBarShowsTheShareItIsGivenFromLeftToRight()
    {
        // 512 x 64 at a quarter scale, on a screen 1024 wide (0.8 of 1280): 102.4 x 12.8, at (80, 40).
        var bar = Make("Bar", g =>
        {
            var b = g.GetComponent<GuiLinearIndicator>();
            b.indicatorTexture = new Texture2D(512, 64) { name = "Bar" };
            b.offsetX = 100;
            b.offsetY = 50;
            b.percentageToDraw = 0.75f;
        }, typeof(GuiLinearIndicator)).GetComponent<GuiLinearIndicator>();
        Frames(1);
        // The offsets of 100 and 50 scale by 0.8 to 80 and 40. Only the width follows the share:
        // 0.75 of 102.4 is 76.8 and 0.25 of it is 25.6.
        Assert.Equal(new[] { 80, 40, 76.8f, 12.8f }, Drawn());
        bar.percentageToDraw = 0.25f;
        Frames(1);
        Assert.Equal(new[] { 80, 40, 25.6f, 12.8f }, Drawn());
    }

    [Fact]
    public void TheScreenBarShowsItsShareFromTheSideItsDirectionStartsAt()
    {
        var bar = Make("Bar", g =>
        {
            var b = g.GetComponent<GuiLinearIndicator>();
            b.indicatorTexture = new Texture2D(500, 100) { name = "Bar" };
            // A texture scale of 1.25 times the 0.8 screen scale is 1, so the bar draws at its own
            // 500 by 100 pixels.
            b.textureScale = 1.25f;
            b.percentageToDraw = 0.2f;
        }, typeof(GuiLinearIndicator)).GetComponent<GuiLinearIndicator>();
        // 500 x 100 drawn at (0, 0); a fifth of it shows.
        var expected = new System.Collections.Generic.Dictionary<GuiLinearIndicator.IndicatorDirection, float[]>
        {
            { GuiLinearIndicator.IndicatorDirection.LeftToRight, new float[] { 0, 0, 100, 100 } },
            { GuiLinearIndicator.IndicatorDirection.RightToLeft, new float[] { 400, 0, 100, 100 } },
            { GuiLinearIndicator.IndicatorDirection.TopToBottom, new float[] { 0, 0, 500, 20 } },
            { GuiLinearIndicator.IndicatorDirection.BottomToTop, new float[] { 0, 80, 500, 20 } },
        };
        // Each direction keeps a fifth of the bar on its starting side: right to left puts the 100
        // pixels at x 400, bottom to top puts the 20 pixels at y 80.
        foreach (var pair in expected)
        {
            bar.direction = pair.Key;
            Frames(1);
            Assert.Equal(pair.Value, Drawn());
        }
        // Out of range is held to 0..1.
        bar.percentageToDraw = 3;
        Frames(1);
        // The share itself is stored as 1, and the whole bar is drawn.
        Assert.Equal(1, bar.percentageToDraw);
        Assert.Equal(new float[] { 0, 0, 500, 100 }, Drawn());
    }

    // ---- C10: movers ----

    [Fact]
    public void MoversWobbleRideScrollTheirTextureAndSlideUnderTheFinger()
    {
        MakeCamera(new Vector3(0, 0, -10), true);
        // The wobble is 10 degrees of z at a rate of 2, and after π/4 seconds it has reached its
        // peak of 10.
        var flag = Make("Flag", g => { var w = g.GetComponent<Wobble>(); w.rotationMagnitude = new Vector3(0, 0, 10); w.rotationRate = new Vector3(0, 0, 2); }, typeof(Wobble));
        var lift = Make("Lift", g => { g.transform.position = new Vector3(5, 0, 0); g.GetComponent<Rigidbody>().isKinematic = true; }, typeof(BoxCollider), typeof(Rigidbody), typeof(Elevator));
        var river = Painted("River", "Water");
        river.AddComponent<ScrollTexture>().scrollSpeed = new Vector2(0.1f, -0.2f);
        var map = Make("Map", null, typeof(TouchSlide), typeof(MoveTo));

        Seconds(Mathf.PI / 4);
        Assert.Equal(10, flag.transform.localEulerAngles.z, 0);
        Seconds(Mathf.PI * 3 / 4);
        // After π seconds in all the lift has moved 10 down and kept its x of 5.
        Assert.Equal(-10, lift.transform.position.y, 0);
        Assert.Equal(5, lift.transform.position.x);
        // The texture moves at its speed, in steps of a twentieth of a second.
        var offset = river.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
        // Each bound allows the offset to trail by up to one twentieth-of-a-second step, with a
        // small slack for float error.
        Assert.InRange(offset.x, 0.1f * (Time.time - 0.05f), 0.1f * Time.time + 1e-4f);
        Assert.InRange(offset.y, -0.2f * Time.time - 2e-4f, -0.2f * (Time.time - 0.05f));

        // A drag right by a tenth of the screen and up by a twentieth slides the map 6 left and 3 back.
        Engine.MoveMouse(new Vector3(500, 300, 0));
        Engine.MouseButton(0, true);
        Frames(2);
        // A tenth of the screen width gives 6 units, so right by a tenth and up by a twentieth of
        // the width move the map 6 in -x and 3 in -z.
        Engine.MoveMouse(new Vector3(500 + Screen.width / 10f, 300 + Screen.width / 20f, 0));
        Frames(2);
        Engine.MouseButton(0, false);
        Frames(1);
        Assert.Equal(-6, map.transform.position.x, 3);
        Assert.Equal(-3, map.transform.position.z, 3);
        // Sliding switches off the map's MoveTo.
        Assert.False(map.GetComponent<MoveTo>().enabled);
        // It stops at its bounds.
        Engine.MouseButton(0, true);
        Frames(2);
        // A drag of a whole screen width would go past the bound of -10, so the map stops there.
        Engine.MoveMouse(new Vector3(500 + Screen.width, 300, 0));
        Frames(2);
        Engine.MouseButton(0, false);
        Assert.Equal(-10, map.transform.position.x);
        // A touch that begins on a frame with no physics step slides from where it began.
        Time.fixedDeltaTime = 1;
        Engine.Touches(new Touch { position = new Vector2(500, 300), phase = TouchPhase.Began });
        Frames(1);
        Time.fixedDeltaTime = 0.02f;
        Engine.Touches(new Touch { position = new Vector2(500 - Screen.width / 10f, 300), deltaPosition = new Vector2(-Screen.width / 10f, 0), phase = TouchPhase.Moved });
        Frames(2);
        Engine.Touches();
        Frames(1);
        // The finger moves left by a tenth of the width, which slides the map 6 the other way,
        // from -10 to -4.
        Assert.Equal(-4, map.transform.position.x, 3);
    }

    // ---- C11: toggles and sounds ----

    [Fact]
    public void TogglesSwitchTheirTextureAndSoundButtonsPlayTheirClipsInTurn()
    {
        MakeCamera(new Vector3(0, 0, -10), true);
        Texture on = new Texture2D(1, 1) { name = "On" }, off = new Texture2D(1, 1) { name = "Off" };
        var toggle = Make("Toggle", g => { g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); var t = g.AddComponent<ToggleButton>(); t.onTexture = on; t.offTexture = off; }, typeof(BoxCollider));
        Frames(1);
        // The toggle starts on and shows its on texture; a tap turns it off and shows the off
        // texture.
        Assert.Same(on, toggle.GetComponent<Renderer>().material.mainTexture);
        Do("tap Toggle");
        Assert.False(toggle.GetComponent<ToggleButton>().isOn);
        Assert.Same(off, toggle.GetComponent<Renderer>().material.mainTexture);

        AudioClip beep = new AudioClip { name = "Beep" }, boop = new AudioClip { name = "Boop" };
        var sound = Make("Sound", g =>
        {
            g.transform.position = new Vector3(0.2f, 0.2f, 0);
            g.GetComponent<GUITexture>().pixelInset = new Rect(-20, -20, 40, 40);
            g.GetComponent<SoundEffectsButton>().audioClipArray = new[] { beep, boop };
        }, typeof(GUITexture), typeof(AudioSource), typeof(Button2D), typeof(SoundEffectsButton));
        var source = sound.GetComponent<AudioSource>();
        Frames(1);
        Assert.False(source.isPlaying);
        Do("tap Sound");
        // Each tap plays the next clip and wraps after the last: beep, boop, beep.
        Assert.Same(beep, source.clip);
        Assert.True(source.isPlaying);
        Do("tap Sound");
        Assert.Same(boop, source.clip);
        Do("tap Sound");
        Assert.Same(beep, source.clip);

        // Music: the intro clip, then the loop; and a sound once the object has shown for a couple of frames.
        var music = Make("Music", g => { g.GetComponent<AudioSource>().clip = new AudioClip { name = "Intro", length = 2 }; g.GetComponent<PlayAudioAfter>().otherClip = boop; }, typeof(AudioSource), typeof(PlayAudioAfter));
        var chime = Make("Chime", null, typeof(AudioSource), typeof(PlayAudioOnVisible));
        Frames(2);
        // The chime is silent after two frames and playing after the third.
        Assert.False(chime.GetComponent<AudioSource>().isPlaying);
        Frames(1);
        Assert.True(chime.GetComponent<AudioSource>().isPlaying);
        Seconds(1.8f);
        // At 1.8 seconds the intro still plays; by 2 seconds the loop clip has replaced it.
        Assert.Equal("Intro", music.GetComponent<AudioSource>().clip.name);
        Seconds(0.2f);
        Assert.Same(boop, music.GetComponent<AudioSource>().clip);
        Assert.True(music.GetComponent<AudioSource>().loop && music.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TheTiltToggleIsOnlyForDevicesWithATiltSensor()
    {
        Texture on = new Texture2D(1, 1) { name = "On" }, off = new Texture2D(1, 1) { name = "Off" };
        System.Action<GameObject> setup = g =>
        {
            g.transform.position = new Vector3(0.8f, 0.8f, 0);
            g.GetComponent<GUITexture>().pixelInset = new Rect(-20, -20, 40, 40);
            g.GetComponent<TiltToggleButton>().onTexture = on;
            g.GetComponent<TiltToggleButton>().offTexture = off;
        };
        var desk = Make("Tilt", setup, typeof(GUITexture), typeof(Button2D), typeof(TiltToggleButton));
        Frames(1);
        // On the default platform the button switches itself off.
        Assert.False(desk.activeSelf);

        // On Android the button stays up with tilt on, and a tap turns tilt off and shows the off
        // texture.
        Engine.platform = RuntimePlatform.Android;
        var phone = Make("Tilt", setup, typeof(GUITexture), typeof(Button2D), typeof(TiltToggleButton));
        Frames(1);
        Assert.True(TiltToggleButton.isTiltEnabled);
        Do("tap Tilt");
        Assert.False(TiltToggleButton.isTiltEnabled);
        Assert.Same(off, phone.GetComponent<GUITexture>().texture);
        // The next scene's button keeps the setting.
        Object.Destroy(phone);
        Make("Tilt", setup, typeof(GUITexture), typeof(Button2D), typeof(TiltToggleButton));
        Frames(2);
        Assert.False(TiltToggleButton.isTiltEnabled);
        Do("tap Tilt");
        Assert.True(TiltToggleButton.isTiltEnabled);
    }

    // ---- C12: FpsCounter ----

    [Fact]
    public void TheFpsCounterCountsFramesEachSecondAndF1ShowsIt()
    {
        // A real clock at 0.09 s a frame: each window just over a second is 12 frames.
        Engine.realtimeClock = () => Time.frameCount * 0.09;
        Make("Fps", g => g.GetComponent<FpsCounter>().show = false, typeof(FpsCounter));
        Frames(1);
        // Before a window has ended, the counter reads 30.
        Assert.Equal(30, FpsCounter.fps);
        Assert.Empty(Engine.guiDrawn);
        Frames(24);
        // Two windows of 12 frames have passed, so the count reads 12.
        Assert.Equal(12, FpsCounter.fps);
        Do("key F1");
        // F1 shows the counter, padded to three digits, at the screen's top left.
        Assert.Contains(Engine.guiDrawn, d => d.StartsWith("label \"FPS : 012\" at (0, 0,"));
    }
}
