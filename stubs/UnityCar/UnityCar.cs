// Stand-in for the UnityCar 2.x vehicle physics package: a small deterministic straight-line model. Each fixed step
// the CarController reads its input; the Drivetrain turns throttle, the gear's ratio, maxPower x powerMultiplier and
// the powered wheels' forward grip into engine rpm and the car Rigidbody's speed along transform.forward. Shifts take
// shiftTime with no drive (changingGear), and drive torque fades to nothing at maxRPM. gearRatios: 0 reverse,
// 1 neutral, 2.. forward gears.
using System;
using UnityEngine;

/// <summary>
/// CarController.FixedUpdate clamps its subclass's input and passes it to Drivetrain.Step, which
/// reads the Axles and Wheel components, updates rpm and the body's forward velocity, then sets
/// each wheel's spin from the new speed; CarDynamics only copies each axle's grip factor to its
/// wheels at Start.
/// </summary>
public abstract class CarController : MonoBehaviour
{
    Drivetrain train;
    protected Drivetrain drivetrain { get { if (train == null) train = GetComponent<Drivetrain>(); return train; } }

    protected void Start()
    {
        CarDynamics dynamics = GetComponent<CarDynamics>();
        if (dynamics != null) dynamics.SetWheelsParams();
    }

    protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear);

    void FixedUpdate()
    {
        if (drivetrain == null) return;
        float throttle, brake, steer, handbrake, clutch;
        bool startEngine;
        int targetGear;
        GetInput(out throttle, out brake, out steer, out handbrake, out clutch, out startEngine, out targetGear);
        // The steering input is read but not passed on, so the car only moves along
        // transform.forward, whereas the UnityCar package turns its front wheels with it.
        drivetrain.Step(Mathf.Clamp01(throttle), Mathf.Clamp01(brake + handbrake * 0.5f), Mathf.Clamp01(clutch), startEngine, targetGear, Time.fixedDeltaTime);
    }
}

public class Drivetrain : MonoBehaviour
{
    const float G = 9.81f, RadToRPM = 9.5493f;
    public float[] gearRatios = { -3.3f, 0f, 3.4f, 2.3f, 1.7f, 1.32f, 1.06f, 0.87f };
    public float finalDriveRatio = 3.7f;
    public int gear = 1, neutral = 1;
    public float maxPower = 220f, maxPowerRPM = 6000f, maxRPM = 7000f, minRPM = 900f;
    public float powerMultiplier = 1f, engineInertia = 0.25f, engineFriction = 0.01f;
    public float shiftTime = 0.3f, dragCoefficient = 0.36f, rollingResistance = 0.015f;
    public float rpm;
    public bool changingGear;
    bool running;
    float shiftLeft;

    float EngineTorque(float throttle)
    {
        if (!running) return 0f;
        float r = rpm / maxPowerRPM;
        float full = maxPower * 1000f * powerMultiplier / (maxPowerRPM / RadToRPM) * Mathf.Max(0f, 1f + r - r * r);
        return throttle * full * Mathf.Clamp01((maxRPM - rpm) / (0.03f * maxRPM)) - engineFriction * rpm;
    }

    internal void Step(float throttle, float brake, float clutch, bool startEngine, int targetGear, float dt)
    {
        Rigidbody body = GetComponent<Rigidbody>();
        Axles axles = GetComponent<Axles>();
        Axle[] all = axles == null ? new Axle[0] : new[] { axles.frontAxle, axles.rearAxle };
        float radius = axles != null && axles.rearAxle.leftWheel != null ? axles.rearAxle.leftWheel.radius : 0.34f;
        running |= startEngine;
        if (changingGear)
            changingGear = (shiftLeft -= dt) > 0f;
        else if (targetGear != gear)
        {
            gear = Mathf.Clamp(targetGear, 0, gearRatios.Length - 1);
            changingGear = shiftTime > 0f;
            shiftLeft = shiftTime;
        }

        Vector3 forward = transform.forward;
        float v = Vector3.Dot(body.velocity, forward), m = body.mass;
        float ratio = gearRatios[gear] * finalDriveRatio, torque = EngineTorque(throttle), force = 0f;
        if (changingGear || ratio == 0f || clutch >= 1f)
            rpm += torque / engineInertia * RadToRPM * dt;
        else
        {
            float linked = v / radius * RadToRPM * ratio;
            float launch = minRPM + throttle * (maxPowerRPM * 0.5f - minRPM);
            bool slipping = linked < rpm;
            rpm = slipping ? rpm + (Mathf.Max(linked, launch) - rpm) * Mathf.Min(1f, 8f * dt) : linked;
            if (slipping) torque = Mathf.Max(0f, torque);
            float grip = axles == null ? m * G : 0f;
            foreach (Axle a in all) if (a.powered) grip += 0.5f * Mathf.Max(0f, a.WheelGrip()) * m * G;
            force = Mathf.Clamp(torque * ratio / radius * (1f - clutch), -grip, grip);
        }
        rpm = Mathf.Clamp(rpm, running ? minRPM : 0f, maxRPM);

        float after = v + force / m * dt, resist = (dragCoefficient * v * v + (rollingResistance + brake) * m * G) / m * dt;
        after = after > 0f ? Mathf.Max(0f, after - resist) : Mathf.Min(0f, after + resist);
        body.velocity += forward * (after - v);
        foreach (Axle a in all)
            foreach (Wheel w in new[] { a.leftWheel, a.rightWheel })
                if (w != null) { w.angularVelocity = after / w.radius; w.rpm = w.angularVelocity * RadToRPM; }
    }
}

public class CarDynamics : MonoBehaviour
{
    public Skidmarks skidmarks;

    public void SetWheelsParams()
    {
        Axles axles = GetComponent<Axles>();
        if (axles == null) return;
        foreach (Axle a in new[] { axles.frontAxle, axles.rearAxle })
            foreach (Wheel w in new[] { a.leftWheel, a.rightWheel })
                if (w != null) w.forwardGripFactor = a.forwardGripFactor;
    }
}

[Serializable]
public class Axle
{
    public Wheel leftWheel, rightWheel;
    public float suspensionTravel = 0.2f, forwardGripFactor = 1f;
    public bool powered;

    internal float WheelGrip()
    {
        if (leftWheel == null || rightWheel == null) return forwardGripFactor;
        return (leftWheel.forwardGripFactor + rightWheel.forwardGripFactor) * 0.5f;
    }
}

public class Axles : MonoBehaviour
{
    public Axle frontAxle = new Axle(), rearAxle = new Axle { powered = true };
}

public class Wheel : MonoBehaviour
{
    public float radius = 0.34f, forwardGripFactor = 1f, rpm, angularVelocity;
}

/// <summary>
/// Skidmarks has no body here, so no tyre marks are drawn; in UnityCar this component renders them.
/// </summary>
public class Skidmarks : MonoBehaviour { }
