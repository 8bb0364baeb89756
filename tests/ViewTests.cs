using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>The city views of the main scene (ViewManager) and the camera components.</summary>
public class ViewTests : World
{
    /// <summary>
    /// These properties read ViewManager.instance on every access rather than caching it, so they
    /// always refer to the instance made by the current test's scene.
    /// </summary>
    static ViewManager View { get { return ViewManager.instance; } }
    static Transform CityCamera { get { return View.mainCamera.transform; } }
    static Transform LookAt { get { return View.freeViewLookatLocation.transform; } }

    /// <summary>A screen point with nothing to tap under it (below the enterprise panels).</summary>
    static readonly Vector3 OpenGround = new Vector3(512, 150, 0);

    /// <summary>The main scene with the view manager driving the views itself, as a scene without the battle view has it.</summary>
    void StartOwnView()
    {
        StartMain();
        // The battle view manager is switched off and the view manager on, so mode changes in
        // these tests come from ViewManager alone.
        UnityEngine.Object.FindObjectOfType<BattleViewManager>().enabled = false;
        View.enabled = true;
    }

    /// <summary>
    /// Presses at from, moves a further by/frames on each of frames steps, then releases at from +
    /// by. For example, by (200, 0, 0) over 10 frames moves 20 pixels per frame.
    /// </summary>
    void Drag(Vector3 from, Vector3 by, int frames = 10)
    {
        Engine.MoveMouse(from);
        Engine.MouseButton(0, true);
        // One frame with the button down before any motion, so the press is seen at the start
        // point.
        Frames(1);
        for (var i = 1; i <= frames; i++)
        {
            Engine.MoveMouse(from + by * i / frames);
            Frames(1);
        }
        Engine.MouseButton(0, false);
        // Two frames after the release let the view manager finish the pan, which the isPanning
        // check in the pan test relies on.
        Frames(2);
    }

    [Fact]
    public void TheViewButtonCyclesOverviewAerialAndFreeViews()
    {
        StartOwnView();
        Assert.Equal(ViewManager.Mode.FreeMovement, View.GetMode());
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.Overview, View.GetMode());
        Assert.False(View.inGameUI.activeSelf);
        Assert.Contains("OverviewUI/OverviewTitle: Overview", Do("show"));
        Seconds(2);
        // Precision 0 rounds both distances to whole units, so the camera only has to have arrived
        // to within rounding after the transition.
        Assert.Equal(0, Vector3.Distance(View.overviewCameraLocation.transform.position, CityCamera.position), 0);
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.AerialFixed, View.GetMode());
        Assert.True(View.inGameUI.activeSelf);
        Seconds(2);
        // Nothing built yet: the aerial camera comes 70% of the way in toward what it looks at.
        var aerialLookAt = View.aerialLookatLocation.transform.position;
        // For example, if the aerial camera location is 100 units from its look-at point, the city
        // camera must end up about 30 units from it.
        Assert.Equal(0.3f * Vector3.Distance(View.aerialCameraLocation.transform.position, aerialLookAt), Vector3.Distance(CityCamera.position, aerialLookAt), 0);
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.FreeMovement, View.GetMode());
        // Without the aerial view the cycle is overview and free view only.
        View.supportsAerialFixedMode = false;
        Do("tap ViewButton");
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.FreeMovement, View.GetMode());
        // errors collects every message World's logger receives with type "error", so any logged
        // error fails the test.
        Assert.Empty(errors);
    }

    [Fact]
    public void TheFreeViewTurnsAndZoomsByButtonsKeysAndWheel()
    {
        StartMain();
        Do("tap CloseButton");
        var follow = CityCamera.GetComponent<CameraFollowSmooth>();
        Assert.Equal(25, follow.distanceFromTarget);
        Do("tap RotateLeftButton");
        Seconds(3);
        // The left button turns the yaw from 0 to 45 degrees.
        Assert.Equal(45, CityCamera.eulerAngles.y, 0);
        // Two turns right stop at -45.
        Do("key RightArrow");
        Do("key RightArrow");
        Do("key RightArrow");
        Seconds(3);
        Assert.Equal(315, CityCamera.eulerAngles.y, 0);

        Engine.Axis("Mouse ScrollWheel", 0.1f);
        Frames(1);
        // Worked: 25 - 10 * 0.1 * 200 * (1/30) = 25 - 6.667, which is about 18.333 after one frame
        // of wheel input.
        Assert.Equal(25 - 10 * 0.1f * 200 * Step, follow.distanceFromTarget, 3);
        Do("hold ZoomOutButton 1");
        // Compared exactly, so holding zoom-out for a second must reach and stay at the upper
        // clamp.
        Assert.Equal(10 * View.MaxZoomFactor, follow.distanceFromTarget);
        Engine.Key(KeyCode.UpArrow, true);
        Seconds(2);
        Assert.Equal(10 * View.MinZoomFactor, follow.distanceFromTarget, 3);
        Engine.Key(KeyCode.UpArrow, false);

        // With an overlay open, the wheel is for the overlay.
        Do("tap StatsButton");
        Engine.Axis("Mouse ScrollWheel", -0.1f);
        Frames(1);
        // The distance is unchanged from the value before the Stats overlay opened.
        Assert.Equal(10 * View.MinZoomFactor, follow.distanceFromTarget, 3);
    }

    [Fact]
    public void DraggingPansTheFreeViewAcrossTheCityWithinItsRange()
    {
        StartMain();
        var start = LookAt.position;
        var cameraStart = CityCamera.position;
        Drag(OpenGround, new Vector3(200, 0, 0));
        // The look-at point moves opposite to the drag.
        Assert.True(LookAt.position.x < start.x - 1, "drag right: the city moves right, so the view moves left");
        Assert.Equal(start.z, LookAt.position.z, 3);
        // The camera moves by the same x as the look-at point, so their offset is kept.
        Assert.Equal(LookAt.position.x - start.x, CityCamera.position.x - cameraStart.x, 3);
        Assert.False(View.isPanning);
        Drag(OpenGround, new Vector3(0, -300, 0));
        Assert.True(LookAt.position.z > start.z + 1, "drag down: the view moves forward");
        // Ten long drags push well past the edge; the look-at point must stop exactly at
        // cameraClickRange.xMin.
        for (var i = 0; i < 10; i++) Drag(OpenGround, new Vector3(500, 0, 0));
        Assert.Equal(View.cameraClickRange.xMin, LookAt.position.x, 3);
        // A press on a button is the button's, not a pan.
        var before = LookAt.position;
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.Overview, View.GetMode());
        Assert.Equal(before, LookAt.position);
    }

    [Fact]
    public void PanningFromTheAerialViewStartsWhereTheAerialViewLooked()
    {
        StartOwnView();
        // The pan first moves the free-view look-at away, so the check below shows the point is
        // reset to the aerial look-at rather than left where the pan put it.
        Drag(OpenGround, new Vector3(300, 0, 0));
        Do("tap ViewButton");
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.AerialFixed, View.GetMode());
        Seconds(2);
        Engine.MoveMouse(OpenGround);
        Engine.MouseButton(0, true);
        Frames(1);
        // A press on open ground leaves the aerial view within a single frame.
        Assert.Equal(ViewManager.Mode.FreeMovement, View.GetMode());
        Assert.Equal(View.aerialLookatLocation.transform.position, LookAt.position);
        Engine.MouseButton(0, false);
    }

    [Fact]
    public void AchievementToastSlidesInAtTheTopAndInTheOverviewAtTheLowerLeft()
    {
        StartMain();
        Seconds(3);
        var toast = View.achievementIndicator.transform;
        ViewManager.ShowAchievementOverlay("Big Win", "Profits X 2", null);
        Seconds(1);
        Assert.Equal(View.achievementOnscreenTop.y, toast.position.y, 1);
        Assert.Equal("Big Win", Text("AchievementIndicator/Title"));
        Assert.Equal("Profits X 2", Text("AchievementIndicator/Description"));
        // Six seconds after it was shown, the toast is back at the off-screen top position.
        Seconds(5);
        Assert.Equal(View.achievementOffscreenTop.y, toast.position.y, 1);

        Do("tap ViewButton");
        ViewManager.ShowAchievementOverlay("Overview", "Seen from above", null, 1);
        Seconds(0.5f);
        // With the extra argument 1, the toast has not yet moved after half a second; by two
        // seconds it is on screen.
        Assert.Equal(View.achievementOffscreenLowerLeft, toast.position);
        Seconds(1.5f);
        Assert.Equal(View.achievementOnscreenLowerLeft.x, toast.position.x, 1);
        Assert.Equal(View.achievementOnscreenLowerLeft.y, toast.position.y, 1);
    }

    // ---- C4: the camera components ----

    [Fact]
    public void CamerasFollowShakeAndFitWhatTheyShow()
    {
        var target = Make("Car", g => g.transform.position = new Vector3(0, 0, 0));
        var camera = MakeCamera(new Vector3(0, 5, -10));
        var follow = camera.gameObject.AddComponent<CameraFollowSmooth>();
        follow.target = target.transform;
        follow.followMode = CameraFollowSmooth.FollowMode.TargetAngle;
        follow.targetAngle = 90;
        // With followZ and offset (1, 2, 3), the marker follows the target's x and z plus the
        // offset but not y. A target at (0, 0, 20) puts the marker at (1, 0, 23).
        var marker = Make("Marker", g => { var f = g.GetComponent<FollowTarget>(); f.target = target; f.followZ = true; f.offset = new Vector3(1, 2, 3); }, typeof(FollowTarget));
        var skyline = Make("Skyline", g => g.GetComponent<FollowTarget>().followCamera = true, typeof(FollowTarget));

        target.transform.position = new Vector3(0, 0, 20);
        Seconds(5);
        // At angle 90 the camera sits distanceFromTarget to the target's -x, heightFromTarget up, facing it.
        Assert.Equal(new Vector3(-10, 5, 20).ToString(), camera.transform.position.ToString());
        Assert.Equal((target.transform.position - camera.transform.position).normalized.ToString(), camera.transform.forward.ToString());
        Assert.Equal(new Vector3(1, 0, 23), marker.transform.position);
        Assert.Equal(camera.transform.position.x, skyline.transform.position.x, 2);
        // A look-at offset relative to the target's facing: x to its right, y up, z ahead.
        target.transform.eulerAngles = new Vector3(0, 90, 0);
        follow.lookAtOffset = new Vector3(1, 3, 2);
        follow.makeLookAtOffsetForwardVectorRelative = true;
        Seconds(5);
        // With a yaw of 90, the target's right is -z and its forward is +x. Offset (1, 3, 2)
        // becomes 1 * (0, 0, -1) + (0, 3, 0) + 2 * (1, 0, 0) = (2, 3, -1).
        Assert.Equal((target.transform.position + new Vector3(2, 3, -1) - camera.transform.position).normalized.ToString(), camera.transform.forward.ToString());

        var shake = camera.gameObject.AddComponent<ShakeCamera>();
        // Following is switched off so that only the shake moves the camera.
        follow.enabled = false;
        var rest = camera.transform.position;
        shake.DoCameraShake();
        Frames(1);
        Assert.NotEqual(rest.y, camera.transform.position.y);
        Seconds(1);
        Assert.Equal(rest.y, camera.transform.position.y, 4);

        // 10 units across, at a 60 degree view on a 4:3 screen.
        Assert.Equal(5 / Mathf.Tan(30 * Mathf.Deg2Rad) * 0.75f, CameraHelper.GetDistanceToFitLength(60, 10), 3);
    }

    [Fact]
    public void AFollowingCameraRisesWhileItsTargetIsHiddenAndKeepsOutOfTheAvoidBand()
    {
        var target = Make("Car", g => g.transform.position = Vector3.zero, typeof(BoxCollider));
        var camera = MakeCamera(new Vector3(0, 0, -10));
        var follow = camera.gameObject.AddComponent<CameraFollowSmooth>();
        follow.target = target.transform;
        follow.followMode = CameraFollowSmooth.FollowMode.BiasX;
        follow.heightFromTarget = 0;
        follow.moveUpWhenTargetObstructed = true;
        // The wall sits between the camera (z = -10) and the car (z = 0) and spans y from -2 to 2,
        // hiding the car from a camera at height 0.
        Make("Wall", g => { g.transform.position = new Vector3(0, 0, -5); g.GetComponent<BoxCollider>().size = new Vector3(10, 4, 1); }, typeof(BoxCollider));
        Seconds(1);
        Assert.True(camera.transform.position.y > 0.5f, "rises while the wall hides the car");
        Seconds(10);
        var risen = camera.transform.position.y;
        // The camera settles above the wall's top edge at 2 but no higher than 5.
        Assert.InRange(risen, 2, 5);
        Seconds(2);
        Assert.Equal(risen, camera.transform.position.y, 0);

        follow.moveUpWhenTargetObstructed = false;
        follow.avoidHeight = 0;
        follow.avoidRange = 4;
        follow.heightFromTarget = -1.9f;
        Seconds(5);
        // With avoidHeight 0 and avoidRange 4, a height of -1.9 falls inside the band from -4 to 4
        // and is pushed to its nearer edge, -4. A height of +1.9 is likewise pushed to 4.
        Assert.Equal(-4, camera.transform.position.y, 1);
        follow.heightFromTarget = 1.9f;
        Seconds(5);
        Assert.Equal(4, camera.transform.position.y, 1);
    }
}
