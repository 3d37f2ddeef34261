/*
 * Builds the two race scenes, which share one layout from Race. Race adds a long track box and a
 * car on each of two spawns, then a canvas. On that canvas, InGameInput and AIHandler both go
 * through CarHandler, so they share one sparks template and one inactive opponent card template.
 * The results panel from Results is filled mostly by reflection over FinishStatsHandler's public
 * fields. The tutorial's message groups are set the same way, by field name.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The race scenes: the track, the two cars on their spawns (the spawns turn the cars to face the track, world +x, so a
// car's local z is its distance), the race input, the AI, the results panel and the popups.
public static partial class Scenes
{
    /// <summary>
    /// Both level scenes build the same race.
    /// </summary>
    static void BuildlevelTier1() { Race(); }

    static void BuildlevelHarbour() { Race(); }

    static void Race()
    {
        Common();
        // The track box spans x = -100 to 500 and is 20 wide, with its top at y = 0, so cars
        // starting at x = 0 have 500 units ahead along +x.
        BoxCollider track = Go("Track").AddComponent<BoxCollider>();
        track.center = new Vector3(200f, -0.5f, 0f);
        track.size = new Vector3(600f, 1f, 20f);
        // Lanes at z = -2 and z = 2 put the two cars 4 units apart, side by side.
        RaceCar("PlayerSpawn", -2f);
        RaceCar("OpponentSpawn", 2f);

        RectTransform canvas = Canvas("RaceCanvas");
        TopBar(canvas);
        // This one ParticleSystem object, kept under the templates, serves as the particle prefab
        // for both handlers.
        GameObject sparks = Go("ImpactSparks", Templates());
        sparks.AddComponent<ParticleSystem>();
        // The opponent card template is made without a parent and hidden.
        GameObject prefab = Card("OpponentCard", null).gameObject;
        prefab.SetActive(false);

        InGameInput input = Ui<InGameInput>("InGameInput", canvas);
        input.cardSlots = Enumerable.Range(0, 3).Select(i => Card("CardSlot" + i, input.transform)).ToArray();
        CarHandler(input, sparks, prefab);
        // Results runs before Wire(input), so finishStats is already set when the input is wired.
        input.finishStats = Results(canvas, input);
        Wire(input).countdownText.gameObject.SetActive(false);

        AIHandler ai = Ui<AIHandler>("AIHandler", canvas);
        // These set the AI at both ends of its skill scale. The start RPM aim is 3500 at skill 0
        // and 5400 at skill 10, and the shift RPM spread narrows from 600 at skill 0 to 100 at
        // skill 10.
        ai.skill0StartRPMAim = 3500f;
        ai.skill10StartRPMAim = 5400f;
        ai.shiftRPMSpreadSkill0 = 600f;
        ai.shiftRPMSpreadSkill10 = 100f;
        CarHandler(ai, sparks, prefab);

        FTUEHandler ftue = Ui<FTUEHandler>("FTUEHandler", canvas);
        // Each name is both the child's name and a public field of FTUEHandler. GetField returns
        // null for a name that is no public field, and SetValue on null then throws, so renaming a
        // field means renaming it here too.
        foreach (string f in new[] { "revMessage", "engineSpeedMessage", "shiftUpMessage", "ShiftUpHighlight", "weaponTapMessage", "boosterTapMessage" })
        {
            CanvasGroup g = Ui<CanvasGroup>(f, ftue.transform);
            g.gameObject.SetActive(false);
            typeof(FTUEHandler).GetField(f).SetValue(ftue, g);
        }
        Popups(canvas);
    }

    /// <summary>
    /// Builds a 1300-mass car under the spawn, with drive, dynamics, axle, controller and audio
    /// components, a Body and two hidden nitrous flares.
    /// </summary>
    static void RaceCar(string spawn, float lane)
    {
        Transform s = Go(spawn).transform;
        s.position = new Vector3(0f, 0f, lane);
        s.rotation = Quaternion.Euler(0f, 90f, 0f);
        GameObject car = Go("Car", s);
        car.AddComponent<Rigidbody>().mass = 1300f;
        car.AddComponent<Drivetrain>();
        car.AddComponent<CarDynamics>();
        car.AddComponent<Axles>();
        car.AddComponent<UnityCarController>();
        car.AddComponent<AudioSource>();
        GameObject body = Go("Body", car.transform);
        // Reading .mesh on a new MeshFilter gives it a fresh mesh, whose bounds are set to 1.9 by
        // 1.4 by 4.6, centred 0.7 up.
        body.AddComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0f, 0.7f, 0f), new Vector3(1.9f, 1.4f, 4.6f));
        body.AddComponent<MeshCollider>();
        Go("NitrousFlareLeft", car.transform).SetActive(false);
        Go("NitrousFlareRight", car.transform).SetActive(false);
    }

    static void CarHandler(BaseCarHandler h, GameObject sparks, GameObject card)
    {
        h.cardDisplayPrefab = card;
        // The same sparks object goes into all three particle prefab fields.
        h.impactParticlePrefab = h.bulletTrailParticlePrefab = h.windowSmokeParticlePrefab = sparks;
        // Each handler gets its own hidden SkidMarks child.
        h.skidMarkObject = Go("SkidMarks", h.transform);
        h.skidMarkObject.SetActive(false);
    }

    static FinishStatsHandler Results(Transform canvas, InGameInput input)
    {
        RectTransform panel = Ui("FinishStats", canvas);
        panel.gameObject.SetActive(false);
        FinishStatsHandler f = panel.gameObject.AddComponent<FinishStatsHandler>();
        f.inputHandler = input;
        f.fileString = "defaultFile.txt";
        f.encryptionPW = "ENCRYPTION_PASSWORD";
        // Sorts public fields by kind. Names ending in Tag get the object of a CanvasGroup child,
        // and StatsPrizeRow and MyCarEntry fields get a wired child of that type named after the
        // field. All other fields are skipped here.
        foreach (FieldInfo field in typeof(FinishStatsHandler).GetFields())
        {
            if (field.Name.EndsWith("Tag"))
                field.SetValue(f, Ui<CanvasGroup>(field.Name, panel).gameObject);
            else if (field.FieldType == typeof(StatsPrizeRow))
                field.SetValue(f, Wire(Ui<StatsPrizeRow>(field.Name, panel)));
            else if (field.FieldType == typeof(MyCarEntry))
                field.SetValue(f, Wire(Ui<MyCarEntry>(field.Name, panel)));
        }
        f.playerCardContainer = Ui("playerCardContainer", panel);
        f.opponentCardContainer = Ui("opponentCardContainer", panel);
        // Both containers get their own Card0 to Card2, so the child names repeat between them.
        f.playerCards = Enumerable.Range(0, 3).Select(i => Card("Card" + i, f.playerCardContainer)).ToArray();
        f.opponentCards = Enumerable.Range(0, 3).Select(i => Card("Card" + i, f.opponentCardContainer)).ToArray();
        // Wire runs only once every field above is set.
        return Wire(f);
    }
}
