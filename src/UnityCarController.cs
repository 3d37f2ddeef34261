using UnityEngine;

/// <summary>
/// Feeds a CarController with scripted input. It applies a fixed throttle, accel, with no steering,
/// braking or clutch. The handbrake comes from a public flag. Gear changes are requested through
/// ShiftUp and ShiftDown and applied once by the next GetInput call.
/// </summary>
public class UnityCarController : CarController 
{
	public float accel;

    private bool shiftUp;
    private bool shiftDown;
	public bool handbreak;

	public Drivetrain Drivetrain 
	{
		get 
		{
			return drivetrain;
		}
	}
	
	public int Gear 
	{
		get 
		{
			// Gear number counted from neutral, so neutral reads 0.
			return drivetrain.gear - drivetrain.neutral;
		}
	}

	void Start()
	{
		base.Start();

		// Replaces the CarDynamics skidmarks reference with a new instance, so marks go to a copy
		// instead of the assigned object.
		if (GetComponent<CarDynamics>().skidmarks)
		{
			GameObject clone = Instantiate(GetComponent<CarDynamics>().skidmarks.gameObject);
			GetComponent<CarDynamics>().skidmarks = clone.GetComponent<Skidmarks>();
		}
	}

	protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
	{
	    // Throttle drops to zero while a shift is in progress or pending, so each shift happens
	    // without power.
	    throttleInput = drivetrain.changingGear || shiftUp || shiftDown ? 0.0f : accel;
		brakeInput = 0.0f;
		steerInput = 0.0f;
		clutchInput = 0.0f;
		startEngineInput = true;
		targetGear = drivetrain.gear;
		// Each request flag is consumed in one call, so a single ShiftUp moves exactly one gear.
		if (shiftUp)
		{
			targetGear++;
			shiftUp = false;
		}
		if (shiftDown)
		{
			targetGear--;
			shiftDown = false;
		}

		// The target gear never goes below 1.
		targetGear = Mathf.Max(1, targetGear);
		handbrakeInput = handbreak ? 1 : 0;
	}

	public bool ShiftUp()
	{
		if (drivetrain.changingGear)
		{
			return false;
		}
		// Refuses a shift while one is in progress, or when the gear is already at
		// gearRatios.Length - neutral or higher.
		if (drivetrain.gear >= drivetrain.gearRatios.Length - drivetrain.neutral)
		{
			return false;
		}
		shiftUp = true;
		return true;
	}

	public bool ShiftDown()
	{
		if (drivetrain.changingGear)
		{
			return false;
		}
		if (drivetrain.gear <= 1)
		{
			return false;
		}
		shiftDown = true;
		return true;
	}
}
