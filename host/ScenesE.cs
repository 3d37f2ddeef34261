/*
 * Builds the car dealer scene, adds the Garage's upgrade and visuals panels, and stages the car on
 * show. Each strip goes through EndlessStrip. It puts an EndlessSlider component on a stretched
 * holder, gives it a container that lays items out in a row, and parents an inactive item from
 * StripItem under it as the template. Each strip reports to the state machine object passed in as
 * its target. StripItem makes either a square image item or a button item with an icon and a
 * label. CarOnShow lays out the ground, the camera and a car whose wheels come from ShowWheel and
 * whose painted meshes come from Painted.
 */
using UnityEngine;
using UnityEngine.UI;

// Issue E: the car dealer, the Garage's upgrade and visuals panels, and the car on show.
public static partial class Scenes
{
    /// <summary>
    /// Common runs first, then the dealer's state machine and canvas. Both strips send to that
    /// state machine's object, and the Badge goes under the car strip's item template, so the
    /// template carries it.
    /// </summary>
    static void BuildCarDealer()
    {
        Common();
        PlayMakerFSM fsm = Fsm("CarDealerFSM");
        RectTransform canvas = Canvas("CarDealerCanvas");
        CarDealerCarSlider cars = EndlessStrip<CarDealerCarSlider>("CarSlider", canvas, fsm.gameObject, StripItem(256, false));
        Ui("Badge", cars.prefabGameObject.transform);
        EndlessStrip<CarDealerColorSlider>("ColorSlider", canvas, fsm.gameObject, StripItem(96, false));
        // The tutorial handler is pointed at the same state machine the strips report to.
        Ftue(canvas).carDealerFSM = fsm;
        Popups(canvas);
        // CarOnShow runs last and adds the ground, the camera and the car outside the canvas.
        CarOnShow();
    }

    // The upgrade and visuals panels, shown by the Garage's state machine; their strips and the plate report to it.
    static partial void GarageOfE(Transform canvas)
    {
        // GameObject.Find returns null when no object named GarageFSM exists. The Garage's state
        // machine must therefore be built before this runs, because the strips and the plate
        // handler below all use it.
        GameObject fsm = GameObject.Find("GarageFSM");
        RectTransform upgrades = Stretch(Ui("UpgradePanel", canvas));
        EndlessStrip<CarUpgradesSlider>("UpgradeSlider", upgrades, fsm, StripItem(100, true));
        // Each panel is hidden only after its strips are placed under it, so both panels start
        // hidden.
        upgrades.gameObject.SetActive(false);
        RectTransform visuals = Stretch(Ui("VisualsPanel", canvas));
        EndlessStrip<CarVisualsSlider>("VisualSlider", visuals, fsm, StripItem(100, true));
        EndlessStrip<CarVisualsRimSlider>("RimSlider", visuals, fsm, StripItem(128, false));
        // The plate handler sits on the state machine's object. Each edit of the plate field calls
        // its PlateValueChange, and the new text passed to the listener is ignored.
        CarVisualsHandler plate = fsm.AddComponent<CarVisualsHandler>();
        Ui<InputField>("PlateInput", visuals).onValueChanged.AddListener(s => plate.PlateValueChange());
        visuals.gameObject.SetActive(false);
    }

    // An endless strip over the canvas width; its item template waits inactive under it.
    static T EndlessStrip<T>(string name, Transform parent, GameObject target, GameObject item) where T : EndlessSlider
    {
        // The holder is stretched. Its Container child gets a HorizontalLayoutGroup and a
        // ContentSizeFitter set to preferred width, so the container widens to fit however many
        // items it lays out.
        RectTransform slider = Stretch(Ui(name, parent));
        T s = slider.gameObject.AddComponent<T>();
        s.sliderRectTransform = slider;
        s.slideContainerRectTransform = Ui("Container", slider);
        s.layoutGroup = s.slideContainerRectTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
        s.slideContainerRectTransform.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        // SetParent with false keeps the item's local placement. The item arrives inactive from
        // StripItem, so it stays a hidden template under the strip.
        item.transform.SetParent(slider, false);
        s.prefabGameObject = item;
        s.eventTargetObject = target;
        s.fireInitialEvent = true;
        return s;
    }

    static GameObject StripItem(int width, bool button)
    {
        // The item is made without a parent and hidden at once. Its preferred width is the size
        // the strip's layout group gives it.
        RectTransform item = Ui("Item", null);
        item.gameObject.SetActive(false);
        item.gameObject.AddComponent<LayoutElement>().preferredWidth = width;
        // Image items (button false) get a sprite over a new width-by-width texture, pivoted at
        // its centre. For example, width 96 makes a 96×96 texture and a 96×96 sprite rect.
        if (!button)
        {
            item.gameObject.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(width, width), new Rect(0, 0, width, width), new Vector2(0.5f, 0.5f));
            return item.gameObject;
        }
        // Button items get an EndlessButtonElement instead, whose image and text point at new Icon
        // and Label children.
        EndlessButtonElement e = item.gameObject.AddComponent<EndlessButtonElement>();
        e.image = Ui<Image>("Icon", item);
        e.text = Ui<Text>("Label", item);
        return item.gameObject;
    }

    // The car on its stand: body (with collider, off the ground layer), plate, headlight flares, a shadow projector,
    // the ground-aligned plane, four wheels each with a spinning model carrying a caliper and a blur disc.
    static void CarOnShow()
    {
        // The ground box is 40 by 40 and 1 thick, centred half a unit down, so its top face lies
        // at y = 0.
        BoxCollider ground = Go("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0, -0.5f, 0);
        ground.size = new Vector3(40, 1, 40);
        // The camera stands at (0, 1, 8), turned 180 degrees about y, so it looks back along -z at
        // the car at the origin.
        Camera cam = Go("Main Camera").AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 1, 8);
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        GameObject car = Go("Car");
        car.transform.position = new Vector3(0, 1, 0);
        car.AddComponent<Rigidbody>();
        Axles axles = car.AddComponent<Axles>();
        MeshRenderer body = Painted("Body", car.transform);
        // The body's bounds are 1.8 wide, 0.8 high and 4.2 long, centred 0.6 up, so the body spans
        // 0.2 to 1.0 above the car's origin.
        body.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0, 0.6f, 0), new Vector3(1.8f, 0.8f, 4.2f)) };
        body.gameObject.AddComponent<MeshCollider>();
        body.gameObject.layer = 8;
        // The plate and the headlights sit at z = 2.1, half the body's 4.2 length, which is the
        // body's front face.
        Go("vehicleLicensePlate", car.transform).transform.localPosition = new Vector3(0, 0.4f, 2.1f);
        // i takes only -1 and 1, which puts the two headlights at x = -0.7 and x = 0.7.
        for (int i = -1; i <= 1; i += 2)
            Go("Headlight", car.transform).AddComponent<LensFlare>().transform.localPosition = new Vector3(0.7f * i, 0.6f, 2.1f);
        Go("Shadow", car.transform).AddComponent<Projector>();
        Go("groundAlignedPlane", car.transform);
        // Front wheels sit at z = 1.3 and rear wheels at -1.3; left wheels sit at x = -0.8 and
        // right wheels at 0.8.
        axles.frontAxle.leftWheel = ShowWheel("WheelFL", car.transform, -0.8f, 1.3f);
        axles.frontAxle.rightWheel = ShowWheel("WheelFR", car.transform, 0.8f, 1.3f);
        axles.rearAxle.leftWheel = ShowWheel("WheelRL", car.transform, -0.8f, -1.3f);
        axles.rearAxle.rightWheel = ShowWheel("WheelRR", car.transform, 0.8f, -1.3f);
        // VehicleInformation is added after the body and wheels exist. It is given the body
        // renderer, which carries the Standard material that Painted made.
        car.AddComponent<VehicleInformation>().bodyMeshRenderer = body;
    }

    /// <summary>
    /// Makes a Wheel at (x, 0, z) under the car. Its Model/Hub/Caliper chain carries a
    /// CaliperBehavior, and a painted Blur under Model carries a WheelBlur. global:: names the
    /// top-level Wheel type explicitly.
    /// </summary>
    static global::Wheel ShowWheel(string name, Transform car, float x, float z)
    {
        global::Wheel w = Go(name, car).AddComponent<global::Wheel>();
        w.transform.localPosition = new Vector3(x, 0, z);
        Transform model = Go("Model", w.transform).transform;
        Go("Caliper", Go("Hub", model).transform).AddComponent<CaliperBehavior>();
        Painted("Blur", model).gameObject.AddComponent<WheelBlur>();
        return w;
    }

    /// <summary>
    /// Each call creates a new Material from the Standard shader, so every painted part gets its
    /// own material rather than one shared instance.
    /// </summary>
    static MeshRenderer Painted(string name, Transform parent)
    {
        MeshRenderer r = Go(name, parent).AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }
}
