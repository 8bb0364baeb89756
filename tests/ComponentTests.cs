/*
 * Builds bare objects with Make and a camera with MakeCamera, then steps frames or seconds and
 * feeds mouse and touch input through Engine to check one component at a time. Only the components
 * named in each Make call are on an object, so each test sets just the fields it relies on. The
 * covered components are the rotator, the object pool, the 3D and 2D buttons, MoveTo, LookAt and
 * LerpAngle.
 */
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class ComponentTests : World
{
    [Fact]
    public void RotateTurnsItsObjectOverASecond()
    {
        // 90 degrees a second reaching 90 after 30 frames shows that 30 frames make one second of
        // game time here.
        var go = Make("Spinner", g => g.GetComponent<Rotate>().rotationRate = new Vector3(0, 90, 0), typeof(Rotate));
        Frames(30);
        Assert.Equal(90, go.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void GameObjectPoolHandsOutRoundRobinAndTakesBack()
    {
        var prefab = Make("Bullet");
        prefab.SetActive(false);
        // A pool of two hands out objects in turn, so the third request gives back the first
        // object even though it is still out.
        var pool = Make("Pool", g => { var p = g.GetComponent<GameObjectPool>(); p.prefab = prefab; p.poolSize = 2; }, typeof(GameObjectPool));
        var first = pool.GetComponent<GameObjectPool>().GetNextObject();
        var second = pool.GetComponent<GameObjectPool>().GetNextObject();
        Assert.NotSame(first, second);
        // A handed-out object is active and detached from the pool; ReturnToPool hides it and
        // parents it under the pool again.
        Assert.True(first.activeSelf && first.transform.parent == null);
        Assert.Same(first, pool.GetComponent<GameObjectPool>().GetNextObject());
        first.GetComponent<PooledGameObject>().ReturnToPool();
        Assert.False(first.activeSelf);
        Assert.Same(pool.transform, first.transform.parent);
    }

    /// <summary>
    /// Each button gets a BoxCollider beside ButtonIn3D so the pointer's ray has something to hit;
    /// only the name and position differ.
    /// </summary>
    static ButtonIn3D MakeButton(string name, Vector3 position)
    {
        return Make(name, g => g.transform.position = position, typeof(BoxCollider), typeof(ButtonIn3D)).GetComponent<ButtonIn3D>();
    }

    [Fact]
    public void ButtonIn3DTakesATapAndOnlyOneControlClaimsIt()
    {
        MakeCamera(new Vector3(0, 0, -10));
        var button = MakeButton("Play", Vector3.zero);
        // Twin sits exactly on Play, so both are under the pointer, yet only Play reports the tap.
        // Other, three units to the side, is not hit at all.
        var twin = MakeButton("Twin", Vector3.zero);
        var other = MakeButton("Other", new Vector3(3, 0, 0));
        Frames(1);
        Engine.MoveMouse(Player.ScreenPointOf("Play").Value);
        Engine.MouseButton(0, true);
        Assert.False(other.IsTapped());
        Assert.True(button.IsTapped());
        Assert.False(twin.IsTapped());
        Frames(1);
        // A tap is reported only on the frame the press begins; held into the next frame it is no
        // longer a tap.
        Assert.False(button.IsTapped());
        Engine.MouseButton(0, false);
        Frames(1);
        // Releasing the mouse clears the shared flag that a tap is being held.
        Assert.False(Button2D.externalTapHeld);
    }

    [Fact]
    public void DragableButtonIn3DFollowsThePointerWhileHeld()
    {
        MakeCamera(new Vector3(0, 0, -10));
        // The handle sits at depth 5, and the pointer is later aimed at world points on that same
        // plane, so its x and y should land on them within a tenth.
        var button = MakeButton("Handle", new Vector3(0, 0, 5));
        button.isDragable = true;
        Frames(1);
        Engine.MoveMouse(Player.ScreenPointOf("Handle").Value);
        Engine.MouseButton(0, true);
        Frames(1);
        Engine.MoveMouse(Camera.main.WorldToScreenPoint(new Vector3(2, 1, 5)));
        Frames(1);
        Assert.Equal(2, button.transform.position.x, 1);
        Assert.Equal(1, button.transform.position.y, 1);
        // Asking for a tap while the drag goes on neither taps nor drops the drag.
        Assert.False(button.IsTapped());
        Engine.MoveMouse(Camera.main.WorldToScreenPoint(new Vector3(3, 1, 5)));
        Frames(1);
        Assert.Equal(3, button.transform.position.x, 1);
        Engine.MouseButton(0, false);
        Frames(1);
        // A finger drag taps on its first frame only.
        Engine.Touches(new Touch { position = Camera.main.WorldToScreenPoint(button.transform.position), phase = TouchPhase.Began });
        Assert.True(button.IsTapped());
        Frames(1);
        // Moving the finger to x 0 is not a tap, and one frame later the button has followed it
        // there.
        Engine.Touches(new Touch { position = Camera.main.WorldToScreenPoint(new Vector3(0, 1, 5)), phase = TouchPhase.Moved });
        Assert.False(button.IsTapped());
        Frames(1);
        Assert.Equal(0, button.transform.position.x, 1);
    }

    [Fact]
    public void Button2DIsTappedInsideItsRectOnly()
    {
        var button = Make("Go", g =>
        {
            // As a GUITexture, the position 0.5, 0.5 is the centre of the screen and zero scale
            // leaves the 100 by 40 pixel inset as the whole rect. Only 50 pixels either side of
            // centre count, so a press 70 to the right misses.
            g.transform.position = new Vector3(0.5f, 0.5f, 0);
            g.transform.localScale = Vector3.zero;
            g.GetComponent<GUITexture>().pixelInset = new Rect(-50, -20, 100, 40);
        }, typeof(GUITexture), typeof(Button2D)).GetComponent<Button2D>();
        Frames(1);
        Engine.MoveMouse(new Vector3(Screen.width / 2 + 70, Screen.height / 2, 0));
        Engine.MouseButton(0, true);
        Assert.False(button.IsTapped());
        Frames(1);
        Engine.MouseButton(0, false);
        Frames(1);
        Assert.Contains("Go", Do("show"));
        Do("tap Go");
        // Pressing on the button's own screen point is a tap and sets the shared held-tap flag.
        Engine.MoveMouse(Player.ScreenPointOf("Go").Value);
        Engine.MouseButton(0, true);
        Assert.True(button.IsTapped());
        Assert.True(Button2D.externalTapHeld);
    }

    [Fact]
    public void MoveToGoesToItsTargetAndBackAfterTheGivenTime()
    {
        var go = Make("Sign", g => g.transform.position = new Vector3(0, 10, 0), typeof(MoveTo));
        var moveTo = go.GetComponent<MoveTo>();
        moveTo.moveToTargetPosition = Vector3.zero;
        // With a two-second stay, the sign is at the target 1.5 seconds in and back at its start
        // of y 10 by 3.5 seconds.
        moveTo.MoveIn(2);
        Seconds(1.5f);
        Assert.True(go.transform.position.y < 0.1f);
        Seconds(2);
        Assert.True(go.transform.position.y > 9.9f);
    }

    [Fact]
    public void LookAtFacesItsTargetAndLerpAngleEasesToItsAngles()
    {
        var target = Make("Target", g => g.transform.position = new Vector3(10, 0, 0));
        var looker = Make("Looker", g => g.GetComponent<LookAt>().target = target.transform, typeof(LookAt));
        var turner = Make("Turner", g => g.GetComponent<LerpAngle>().eulerTarget = new Vector3(0, 90, 0), typeof(LerpAngle));
        Frames(1);
        // The target lies straight along +x, so looking at it turns forward to (1, 0, 0) after a
        // single frame.
        Assert.Equal(1, looker.transform.forward.x, 3);
        Seconds(2);
        // Two seconds are enough for the eased turn to reach 90 degrees to the nearest degree.
        Assert.Equal(90, turner.transform.eulerAngles.y, 0);
    }
}
