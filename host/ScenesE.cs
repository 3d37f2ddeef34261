using UnityEngine;
using UnityEngine.UI;

// Issue E: the car dealer, the Garage's upgrade and visuals panels, and the car on show.
public static partial class Scenes
{
    static void BuildCarDealer()
    {
        Common();
        PlayMakerFSM fsm = Fsm("CarDealerFSM");
        RectTransform canvas = Canvas("CarDealerCanvas");
        CarDealerCarSlider cars = Strip<CarDealerCarSlider>("CarSlider", canvas, fsm.gameObject, Item(256, false));
        Ui("Badge", cars.prefabGameObject.transform);
        Strip<CarDealerColorSlider>("ColorSlider", canvas, fsm.gameObject, Item(96, false));
        Ftue(canvas).carDealerFSM = fsm;
        Popups(canvas);
        ShowCar();
    }

    // The upgrade and visuals panels, shown by the Garage's state machine; their strips and the plate report to it.
    static partial void GarageOfE(Transform canvas)
    {
        GameObject fsm = GameObject.Find("GarageFSM");
        RectTransform upgrades = Panel("UpgradePanel", canvas);
        Strip<CarUpgradesSlider>("UpgradeSlider", upgrades, fsm, Item(100, true));
        upgrades.gameObject.SetActive(false);
        RectTransform visuals = Panel("VisualsPanel", canvas);
        Strip<CarVisualsSlider>("VisualSlider", visuals, fsm, Item(100, true));
        Strip<CarVisualsRimSlider>("RimSlider", visuals, fsm, Item(128, false));
        CarVisualsHandler plate = fsm.AddComponent<CarVisualsHandler>();
        Ui<InputField>("PlateInput", visuals).onValueChanged.AddListener(s => plate.PlateValueChange());
        visuals.gameObject.SetActive(false);
    }

    static RectTransform Panel(string name, Transform parent)
    {
        RectTransform panel = Ui(name, parent);
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = Vector2.one;
        return panel;
    }

    // An endless strip over the canvas width; its item template waits inactive under it.
    static T Strip<T>(string name, Transform parent, GameObject target, GameObject item) where T : EndlessSlider
    {
        RectTransform slider = Panel(name, parent);
        T s = slider.gameObject.AddComponent<T>();
        s.sliderRectTransform = slider;
        s.slideContainerRectTransform = Ui("Container", slider);
        s.layoutGroup = s.slideContainerRectTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
        s.slideContainerRectTransform.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        item.transform.SetParent(slider, false);
        s.prefabGameObject = item;
        s.eventTargetObject = target;
        s.fireInitialEvent = true;
        return s;
    }

    static GameObject Item(int width, bool button)
    {
        RectTransform item = Ui("Item", null);
        item.gameObject.SetActive(false);
        item.gameObject.AddComponent<LayoutElement>().preferredWidth = width;
        Sprite art = Sprite.Create(new Texture2D(width, width), new Rect(0, 0, width, width), new Vector2(0.5f, 0.5f));
        if (!button)
        {
            item.gameObject.AddComponent<Image>().sprite = art;
            return item.gameObject;
        }
        EndlessButtonElement e = item.gameObject.AddComponent<EndlessButtonElement>();
        e.image = Ui<Image>("Icon", item);
        e.text = Ui<Text>("Label", item);
        return item.gameObject;
    }

    // The car on its stand: body (with collider, off the ground layer), plate, headlight flares, a shadow projector,
    // the ground-aligned plane, four wheels each with a spinning model carrying a caliper and a blur disc.
    static VehicleInformation ShowCar()
    {
        BoxCollider ground = Go("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0, -0.5f, 0);
        ground.size = new Vector3(40, 1, 40);
        Camera cam = Go("Main Camera").AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 1, 8);
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        GameObject car = Go("Car");
        car.transform.position = new Vector3(0, 1, 0);
        car.AddComponent<Rigidbody>();
        Axles axles = car.AddComponent<Axles>();
        MeshRenderer body = Renderer("Body", car.transform);
        body.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0, 0.6f, 0), new Vector3(1.8f, 0.8f, 4.2f)) };
        body.gameObject.AddComponent<MeshCollider>();
        body.gameObject.layer = 8;
        Go("vehicleLicensePlate", car.transform).transform.localPosition = new Vector3(0, 0.4f, 2.1f);
        for (int i = -1; i <= 1; i += 2)
            Go("Headlight", car.transform).AddComponent<LensFlare>().transform.localPosition = new Vector3(0.7f * i, 0.6f, 2.1f);
        Go("Shadow", car.transform).AddComponent<Projector>();
        Go("groundAlignedPlane", car.transform);
        axles.frontAxle.leftWheel = Wheel("WheelFL", car.transform, -0.8f, 1.3f);
        axles.frontAxle.rightWheel = Wheel("WheelFR", car.transform, 0.8f, 1.3f);
        axles.rearAxle.leftWheel = Wheel("WheelRL", car.transform, -0.8f, -1.3f);
        axles.rearAxle.rightWheel = Wheel("WheelRR", car.transform, 0.8f, -1.3f);
        VehicleInformation info = car.AddComponent<VehicleInformation>();
        info.bodyMeshRenderer = body;
        return info;
    }

    static global::Wheel Wheel(string name, Transform car, float x, float z)
    {
        global::Wheel w = Go(name, car).AddComponent<global::Wheel>();
        w.transform.localPosition = new Vector3(x, 0, z);
        Transform model = Go("Model", w.transform).transform;
        Go("Caliper", Go("Hub", model).transform).AddComponent<CaliperBehavior>();
        Renderer("Blur", model).gameObject.AddComponent<WheelBlur>();
        return w;
    }

    static MeshRenderer Renderer(string name, Transform parent)
    {
        MeshRenderer r = Go(name, parent).AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }
}
