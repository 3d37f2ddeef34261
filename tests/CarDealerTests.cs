/*
 * Loads the car dealer and garage scenes at a chosen ftue_state, with saved values put in first.
 * It then drives the sliders by drags and the tutorial handler by direct calls, checking the
 * selected names, the events the scenes' state machines receive and the popup titles. Sliders are
 * checked two ways: by the name they report and by which strip item sits at the container's
 * centre, so a selection that did not scroll into place fails. Car stats are checked both from the
 * saved upgrade tiers and from tiers given directly. The shown car's height, flares and wheels are
 * read after single frames.
 */
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue E: the car dealer, the Garage's upgrade and visuals panels, car stats and the car on show.
public class CarDealerTests : HostTest
{
    static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    static string[] Events(string fsm) { return Find<PlayMakerFSM>(fsm).receivedEvents.ToArray(); }

    /// <summary>
    /// An item counts as centred when its x plus the container's offset lies within 1 unit of half
    /// the container width; Single throws if no item or more than one qualifies, so a strip caught
    /// mid-scroll fails.
    /// </summary>
    static string Centred(EndlessSlider s)
    {
        RectTransform c = s.slideContainerRectTransform;
        return c.Cast<RectTransform>().Single(t => Mathf.Abs(t.anchoredPosition.x + c.anchoredPosition.x - c.sizeDelta.x / 2) < 1f).name;
    }

    /// <summary>
    /// Values are put before the scene loads so the scene reads them on start; each entry is a key
    /// and a value, as in "playerUnlockedTier 3".
    /// </summary>
    static void Dealer(int ftueState, params string[] puts)
    {
        Command("put ftue_state " + ftueState);
        foreach (string p in puts)
            Command("put " + p);
        Command("scene CarDealer");
        Frames(3);
    }

    /// <summary>
    /// Null stands for no general popup showing, so one assert can compare against either an
    /// expected title or null.
    /// </summary>
    static string PopupTitle()
    {
        Popup p = PopupHandler.singleton.generalPopup;
        return p.gameObject.activeSelf ? p.titleText.text : null;
    }

    [Fact]
    public void CarSliderIsDraggedToAnotherCarAndSendsCarSelected()
    {
        Dealer(999);
        CarDealerCarSlider cars = Find<CarDealerCarSlider>("CarSlider");
        string first = cars.CurrentlySelectedObject;

        // A 600-unit leftward drag, then two seconds for the slider to settle.
        Command("drag CarSlider -600 0");
        Seconds(2);

        Assert.NotEqual(first, cars.CurrentlySelectedObject);
        Assert.Equal(cars.CurrentlySelectedObject, Centred(cars));
        // Exactly two CARSELECTED: one for the first car on opening and one for the car the drag
        // reaches.
        Assert.Equal(new[] { "CARSELECTED", "CARSELECTED" }, Events("CarDealerFSM").Where(e => e == "CARSELECTED"));
    }

    [Theory]
    [InlineData(1, "", "vehicleAudiS3")]
    [InlineData(3, "", "vehicleFordShelbyGT500")]
    [InlineData(1, "vehicleBMWM3", "vehicleBMWM3")]
    public void CarSliderStartsOnTheDailyCarOrTheFirstCarOfTheUnlockedTier(int tier, string dailyCar, string expected)
    {
        // The bool becomes "True" or "False"; with no daily car the ID is put empty and the slider
        // falls back to the first car of the unlocked tier, the Audi S3 at tier 1 and the Ford
        // Shelby GT500 at tier 3.
        Dealer(999, "playerUnlockedTier " + tier, "dailyUnlockCar " + (dailyCar.Length > 0), "dailyUnlockCarID " + dailyCar);

        CarDealerCarSlider cars = Find<CarDealerCarSlider>("CarSlider");
        Assert.Equal(expected, cars.CurrentlySelectedObject);
        Assert.Equal(expected, Centred(cars));
        Assert.Contains("CARSELECTED", Events("CarDealerFSM"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(2)]
    public void CarSliderShowsTheCarsBySheetOrderLeavingOutSeasonsNotReached(int season)
    {
        Frames(5);
        // Season 0 stands for no season info at all, which must leave out every car that has a
        // season unlock.
        FirebaseHandler.ThisSeasonInfo = season == 0 ? null : new FirebaseHandler.SeasonInfo { seasonNumber = season };
        Dealer(999);

        Vehicles db = Scenes.Data.GetComponent<Vehicles>();
        // Cars with _SeasonUnlock below 0 are always in; the others only when a season is running
        // and their unlock is not above it; all are then ordered by _Order.
        string[] expected = db.rowNames.Select(db.GetRow).Zip(db.rowNames, (r, id) => new { r, id })
            .Where(x => x.r._SeasonUnlock < 0 || (season > 0 && x.r._SeasonUnlock <= season)).OrderBy(x => x.r._Order).Select(x => x.id).ToArray();
        string[] strip = Find<CarDealerCarSlider>("CarSlider").slideContainerRectTransform.Cast<Transform>().Select(t => t.name).ToArray();
        int start = System.Array.IndexOf(strip, expected[0]);
        // The endless strip may repeat the list, so its length must be a whole multiple of it.
        // Reading expected.Length items on from the first expected car, wrapping round, must give
        // the list in order; a strip of 8 for 4 cars starting at index 6 reads 6, 7, 0, 1.
        Assert.Equal(0, strip.Length % expected.Length);
        Assert.Equal(expected, Enumerable.Range(0, expected.Length).Select(i => strip[(start + i) % strip.Length]));
    }

    [Fact]
    public void ColorSliderSnapsANudgeBackAndALongerDragToTheNeighbour()
    {
        Dealer(999);
        CarDealerColorSlider colors = Find<CarDealerColorSlider>("ColorSlider");
        Assert.Equal("grey", colors.CurrentlySelectedObject);

        // A 12-unit nudge is too short to change colour and snaps back to grey; the later 40-unit
        // drag reaches white.
        Command("drag ColorSlider 12 0");
        Seconds(2);
        Assert.Equal("grey", Centred(colors));

        Command("drag ColorSlider 40 0");
        Seconds(2);

        Assert.Equal("white", colors.CurrentlySelectedObject);
        Assert.Equal("white", Centred(colors));
        Assert.Equal(2, Events("CarDealerFSM").Count(e => e == "COLORSELECTED"));
    }

    [Fact]
    public void ColorSliderTakesANameQueuedWhileItsStripWasEmpty()
    {
        Dealer(999);
        CarDealerColorSlider colors = Find<CarDealerColorSlider>("ColorSlider");
        Transform[] items = colors.slideContainerRectTransform.Cast<Transform>().ToArray();
        // The items are taken out so that SwitchToPosition runs on an empty strip; once they are
        // put back, the next frames must still select and centre white.
        foreach (Transform t in items)
            t.SetParent(null, false);
        colors.SwitchToPosition((RectTransform)items.First(t => t.name == "white"));
        foreach (Transform t in items)
            t.SetParent(colors.slideContainerRectTransform, false);
        Frames(3);

        Assert.Equal("white", colors.CurrentlySelectedObject);
        Assert.Equal("white", Centred(colors));
    }

    [Fact]
    public void ColorSliderWithNoColoursStaysEmptyAndTheDealerOpens()
    {
        Command("put ftue_state 999");
        Command("scene CarDealer");
        // The colour list is emptied after the scene command but before any frame runs, so the
        // scene starts with no colours; the car slider must still default to the Audi S3.
        Scenes.Data.GetComponent<Colors>().rowNames = new string[0];
        Frames(3);

        Assert.Equal(0, Find<CarDealerColorSlider>("ColorSlider").slideContainerRectTransform.childCount);
        Assert.Equal("vehicleAudiS3", Find<CarDealerCarSlider>("CarSlider").CurrentlySelectedObject);
    }

    [Fact]
    public void DealerIntroducesItselfBeforeTheFirstCar()
    {
        // At ftue_state 3, one second after loading, the dealer's intro popup must be showing.
        Dealer(3);
        Seconds(1);
        Assert.Equal(Localization.GetString("ftueCarDealerIntroTitle"), PopupTitle());
    }

    [Fact]
    public void DailyFreeCarIsTheOnlyChoiceUntilItIsTaken()
    {
        // The daily car hides the purchase buttons with alpha 0 and shows only the free button and
        // its arrow.
        Dealer(999, "dailyUnlockCar true", "dailyUnlockCarID vehicleBMWM3");
        FTUEHandler ftue = Find<FTUEHandler>("FTUEHandler");
        Assert.True(ftue.carDealerFreeButton.activeSelf && ftue.carDealerFreeArrow.activeSelf);
        Assert.Equal(0f, ftue.carDealerPurchaseButtons.alpha);

        // Taking the car reverses that, hides the dim background and saves dailyUnlockCar as
        // False.
        Command("call FTUEHandler FTUEHandler CarDealerPurchasedCar");

        Assert.False(ftue.carDealerFreeButton.activeSelf || ftue.carDealerFreeArrow.activeSelf || ftue.dimBackground.gameObject.activeSelf);
        Assert.Equal(1f, ftue.carDealerPurchaseButtons.alpha);
        Assert.Equal("dailyUnlockCar = False", Command("save dailyUnlockCar"));
    }

    [Fact]
    public void BuyingTheFirstTierOneCarEndsTheBuyCarStep()
    {
        Dealer(3, "playerSelectedCarName vehicleVWGolfGTI");
        Seconds(1);
        // The first button press dismisses the intro popup shown at ftue_state 3.
        Command("call generalPopup Popup Button1Press");

        Command("call FTUEHandler FTUEHandler CarDealerPurchasedCar");
        Seconds(1);

        // Buying moves ftue_state from 3 to 4 and shows the congratulations popup, whose dismissal
        // reveals the exit button.
        Assert.Equal("ftue_state = 4", Command("save ftue_state"));
        Assert.Equal(Localization.GetString("ftueCarDealerCongratsTitle"), PopupTitle());
        Command("call generalPopup Popup Button1Press");
        Assert.True(Find<FTUEHandler>("FTUEHandler").carExitButton.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(9, 0f)]
    [InlineData(10, 100f)]
    public void TenOwnedCarsUnlockCarCollectorI(int owned, float progress)
    {
        Vehicles db = Scenes.Data.GetComponent<Vehicles>();
        // The first cars by row order get Owned true and the next one gets Owned false explicitly;
        // 9 owned gives 0 progress and 10 reaches 100.
        Dealer(999, db.rowNames.Take(owned).Select(id => id + "Owned true").Concat(new[] { db.rowNames[owned] + "Owned false" }).ToArray());

        Command("call FTUEHandler FTUEHandler CarDealerPurchasedCar");

        Assert.Equal(progress, GameCenterManager.GetAchievementProgress("CarCollectorI"));
    }

    [Theory]
    [InlineData(3, "", "CANCELEXIT")]
    [InlineData(999, "", "CANCELEXIT")]
    [InlineData(999, "vehicleAudiS3", "PROCEED")]
    public void LeavingTheDealerNeedsTheFirstCarBoughtAndSelected(int ftueState, string car, string expected)
    {
        // Only ftue_state 999 with a selected car proceeds; the other cases send CANCELEXIT and
        // show the exit popup.
        Dealer(ftueState, "playerSelectedCarName " + car);
        Seconds(1);
        // This press clears the intro popup shown at ftue_state 3 before leaving is tried.
        Command("call generalPopup Popup Button1Press");

        Command("call FTUEHandler FTUEHandler CarDealerExit");
        Seconds(1);

        Assert.Equal(expected, Events("CarDealerFSM").Last());
        Assert.Equal(expected == "PROCEED" ? null : Localization.GetString("ftueCarDealerExitTitle"), PopupTitle());
    }

    [Theory]
    [InlineData("vehicleMiniCooperS", 3, "PROCEED")]
    [InlineData("vehicleAudiTT", 999, "PROCEED")]
    [InlineData("vehicleAudiTT", 3, null)]
    public void ATutorialCarMustBeOfTierOne(string car, int ftueState, string expected)
    {
        Dealer(ftueState);
        Seconds(1);
        Command("call generalPopup Popup Button1Press");
        Command("fsm CarDealerFSM carToLoad " + car);
        // Loading the dealer already sends events, so only those after this count are checked.
        int before = Events("CarDealerFSM").Length;

        Command("call FTUEHandler FTUEHandler CarDealerCheckTier");
        Seconds(1);

        // A tier-1 car, or any car after the tutorial, proceeds at once; the Audi TT at ftue_state
        // 3 sends nothing until its "Tier 2 car" popup is dismissed.
        Assert.Equal(expected, Events("CarDealerFSM").Skip(before).LastOrDefault());
        if (expected != null)
            return;
        Assert.Contains("Tier 2 car", PopupHandler.singleton.generalPopup.contentText.text);
        Command("call generalPopup Popup Button1Press");
        Assert.Equal("PROCEED", Events("CarDealerFSM").Last());
    }

    [Fact]
    public void CarStatsAddEachBoughtUpgradeTierToTheSheetValues()
    {
        Dealer(999, "vehicleAudiS3EngineTierOwned 2", "vehicleAudiS3TiresTierOwned 5");

        CarInformation saved = new CarInformation("defaultFile.txt", "", Scenes.Data, "vehicleAudiS3");
        // One object reads the tiers from saved data and the other takes them as arguments, and
        // both must agree. Gearbox is 115 + 2×2 from Engine + 3×5 from Tires = 134, and the total
        // is the sum of the three stats, 144 + 134 + 185 = 463.
        CarInformation given = new CarInformation("vehicleAudiS3", 0, 2, 5, 0, 0);

        // Audi S3 120/115/125, Engine 12/2/0 twice, Tires 0/3/12 five times
        foreach (CarInformation c in new[] { saved, given })
            Assert.Equal(new[] { 144, 134, 185, 463, 2, 5 }, new[] { c.power, c.gearbox, c.grip, c.totalScore, c.EngineUpgrade, c.TireUpgrade });
    }

    [Theory]
    [InlineData("Engine", 156, 136, 185)]
    [InlineData("Turbo", 154, 134, 187)]
    [InlineData("Tires", 144, 134, 185)]
    public void CarStatsPreviewOneMoreTierUpToTheFifth(string upgrade, int power, int gearbox, int grip)
    {
        Dealer(999, "vehicleAudiS3EngineTierOwned 2", "vehicleAudiS3TiresTierOwned 5");

        // The extra argument previews one more tier of that upgrade. Engine going from 2 to 3 adds
        // 12 power and 2 gearbox, giving 156 and 136. Turbo from 0 adds 10 power and 2 grip.
        // Tires, already at 5, adds nothing.
        CarInformation c = new CarInformation("defaultFile.txt", "", Scenes.Data, "vehicleAudiS3", upgrade);

        Assert.Equal(new[] { power, gearbox, grip }, new[] { c.power, c.gearbox, c.grip });
    }

    [Fact]
    public void CarOnShowStandsOnTheGroundAndFadesItsFlaresAwayFromTheCamera()
    {
        Dealer(999);
        GameObject car = GameObject.Find("Car");
        // The body mesh renderer sits on a copy under "Body" that holds the licence plate and both
        // headlights.
        Transform copy = car.GetComponent<VehicleInformation>().bodyMeshRenderer.transform;
        LensFlare[] flares = car.GetComponentsInChildren<LensFlare>();

        // a wheel radius of 0.34 plus a fifth of the 0.2 suspension travel above the ground
        Assert.Equal(0.38f, car.transform.position.y, 3);
        // The ground-aligned plane sits just above zero, at 0.005.
        Assert.Equal(0.005f, car.transform.Find("groundAlignedPlane").position.y, 3);
        Assert.Equal("Body", copy.parent.name);
        Assert.Equal(new[] { "vehicleLicensePlate", "Headlight", "Headlight" }, copy.Cast<Transform>().Select(t => t.name));
        Assert.All(flares, f => Assert.Equal(1f, f.brightness));

        // Turned side-on to the camera, each flare must be off or at zero brightness within one
        // frame.
        car.transform.rotation = Quaternion.Euler(0, 90, 0);
        Frames(1);

        Assert.All(flares, f => Assert.False(f.gameObject.activeSelf || f.brightness > 0));
    }

    [Fact]
    public void WheelCaliperStaysStillAndBlurFollowsTheSpeed()
    {
        Dealer(999);
        GameObject car = GameObject.Find("Car");
        Transform model = car.transform.Find("WheelFL/Model");

        // The wheel model is turned 30 degrees about x, yet the caliper's up must still match the
        // car's within 0.001.
        model.localRotation = Quaternion.Euler(30, 0, 0);
        // A speed of 7.5 along z is expected to give the blur material an alpha of 0.5 after one
        // frame.
        car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 7.5f);
        Frames(1);

        Assert.True((car.transform.up - model.Find("Hub/Caliper").up).magnitude < 0.001f);
        Assert.Equal(0.5f, model.Find("Blur").GetComponent<MeshRenderer>().material.color.a, 3);
    }

    /// <summary>
    /// The panel is activated a second after the scene loads, then given one frame to build its
    /// slider.
    /// </summary>
    static void GaragePanel(string panel, int ftueState = 999)
    {
        Command("put ftue_state " + ftueState);
        Command("scene Garage");
        Seconds(1);
        Command("active " + panel + " true");
        Frames(1);
    }

    [Fact]
    public void UpgradeSliderLabelsTheUpgradesAndSendsUpgradeSelected()
    {
        GaragePanel("UpgradePanel");
        CarUpgradesSlider upgrades = Find<CarUpgradesSlider>("UpgradeSlider");
        string first = upgrades.CurrentlySelectedObject;

        Command("drag UpgradeSlider -300 0");
        Seconds(2);

        Assert.NotEqual(first, upgrades.CurrentlySelectedObject);
        Assert.Contains(upgrades.CurrentlySelectedObject, Scenes.Data.GetComponent<CarUpgrades>().rowNames);
        Assert.Equal(upgrades.CurrentlySelectedObject, Centred(upgrades));
        // The centred button's label is the selected upgrade's row name in upper case.
        Assert.Equal(upgrades.CurrentlySelectedObject.ToUpper(), GameObject.Find(Centred(upgrades)).GetComponent<EndlessButtonElement>().text.text);
        Assert.Equal(2, Events("GarageFSM").Count(e => e == "UPGRADESELECTED"));
    }

    [Fact]
    public void MechanicIntroducesUpgradesAndTheFreeUpgradeEndsTheStep()
    {
        // ftue_state 6 is the upgrade step; the free purchase moves it to 7, swapping the free
        // button for the back button.
        GaragePanel("UpgradePanel", 6);
        Command("call generalPopup Popup Button1Press");
        FTUEHandler ftue = Find<FTUEHandler>("FTUEHandler");

        Command("call FTUEHandler FTUEHandler UpgradesShowIntroPopup");
        Seconds(1);
        Assert.Equal(Localization.GetString("ftueUpgradeIntroTitle"), PopupTitle());
        Command("call generalPopup Popup Button1Press");
        Assert.True(ftue.freeUpgradeButton.gameObject.activeSelf);

        Command("call FTUEHandler FTUEHandler UpgradesHandleFreePurchase");

        Assert.Equal("ftue_state = 7", Command("save ftue_state"));
        Assert.False(ftue.freeUpgradeButton.gameObject.activeSelf);
        Assert.True(ftue.upgradeBackButton.gameObject.activeSelf);
    }

    [Fact]
    public void VisualsPickAPartARimAndAPlate()
    {
        GaragePanel("VisualsPanel");
        CarVisuals db = Scenes.Data.GetComponent<CarVisuals>();
        CarVisualsSlider parts = Find<CarVisualsSlider>("VisualSlider");
        CarVisualsRimSlider rims = Find<CarVisualsRimSlider>("RimSlider");
        string part = parts.CurrentlySelectedObject, rim = rims.CurrentlySelectedObject;

        Command("drag VisualSlider -300 0");
        Command("drag RimSlider -300 0");
        Seconds(2);
        // The plate text is set directly and is expected to send exactly one PLATECHANGED.
        GameObject.Find("PlateInput").GetComponent<InputField>().text = "AB-123";

        Assert.NotEqual(part, parts.CurrentlySelectedObject);
        // A part's label is its sheet _Title in upper case, unlike the upgrade labels, which use
        // the row name.
        Assert.Equal(db.GetRow(parts.CurrentlySelectedObject)._Title.ToUpper(), parts.slideContainerRectTransform.Find(Centred(parts)).GetComponent<EndlessButtonElement>().text.text);
        Assert.NotEqual(rim, rims.CurrentlySelectedObject);
        Assert.StartsWith("wheel", rims.CurrentlySelectedObject);
        string[] events = Events("GarageFSM");
        // Each slider is expected to send two events over the opening and its drag, and the plate
        // one.
        Assert.Equal(new[] { 2, 2, 1 }, new[] { "VISUALSELECTED", "RIMSELECTED", "PLATECHANGED" }.Select(e => events.Count(x => x == e)));
    }
}
