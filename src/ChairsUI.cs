/*
 * Places one ChairUI per seat on a stadium-shaped track and turns the ring so the local user's
 * seat, or the seat just picked, sits at the bottom centre. Show grows the chair pool and passes
 * each seat its data. UpdateSlotShift sets a target shift, and Update eases the animated shift
 * toward it, moving every chair each frame until the two match.
 */
using UnityEngine;
using System.Collections.Generic;
using static API999K;

public class ChairsUI : MonoBehaviour {

	public ChairUI chairTemplate;

	private int _chairsCount;

	private List<ChairUI> _chairs = new List<ChairUI>();

	NineKVisController control;
	float virtualSlotShift = 0;
	float virtualSlotShift_Animating = 0;
	bool instantSnapped = false;

	/// <summary>
	/// Track shape in units of RADIUS: two half circles of radius SIZE joined by straight edges of
	/// length 2*SIZE. REAL_LENGTH is that perimeter, 2π+4, and the other constants are fractions of
	/// it. OFFSET places position 0 at the middle of the bottom arc.
	/// </summary>
	const float RADIUS = 115;
	const float SIZE = 1;
	const float REAL_LENGTH = Mathf.PI * 2 + SIZE * 4;
	const float LINELENGTH = SIZE * 2 / REAL_LENGTH;
	const float HALFCIRCLELENGTH = Mathf.PI / REAL_LENGTH;
	const float OFFSET = HALFCIRCLELENGTH / 2;

	public bool IsAnimating
	{
		get
		{
			return virtualSlotShift_Animating != virtualSlotShift;
		}
	}

    void Awake()
    {
        control = GetComponentInParent<NineKVisController>();
        control.LocalChanged += CheckLocalChange;
        chairTemplate.gameObject.SetActive(false);
    }

	void CheckLocalChange(NineKPayload payload)
	{
		if (payload.localChanges.sitSlot != null)
		{
			UpdateSlotShift(payload);
		}
	}

	void Update()
	{
		NineKPayload payload = control.Current;
		if (payload != null && IsAnimating)
		{
			int seatCount = payload.gs.comp.Length;
			// Speed scales with the seat count: with 9 seats the shift moves 5.4 slots per second.
			virtualSlotShift_Animating = Mathf.MoveTowards(virtualSlotShift_Animating, virtualSlotShift
				, Time.smoothDeltaTime * seatCount * 0.6f);
			UpdatePositions(payload);
		}
	}

	/// <summary>
	/// Linear search by Slot; returns null when no chair has that index.
	/// </summary>
	public ChairUI Get(int slotIndex)
	{
		foreach (ChairUI chair in _chairs)
		{
			if (chair.Slot == slotIndex)
			{
				return chair;
			}
		}
		return null;
	}

    public void Show(NineKPayload payload)
    {
		int seatCount = payload.gs.comp.Length;

        if (_chairsCount != seatCount)
        {
            // Creates chairs only for seat indices from the previous count up to the new one;
            // existing chairs are reused.
            for (int i = _chairsCount; i < seatCount; i++)
            {
                ChairUI chair = Instantiate(chairTemplate, gameObject.transform);
                chair.Slot = i;
                chair.name = "Chair " + i;
                chair.gameObject.SetActive(true);
                _chairs.Add(chair);
            }
			chairTemplate.gameObject.SetActive(false);
            _chairsCount = seatCount;
        }

		UpdateSlotShift(payload);

        for (int i = 0; i < payload.gs.comp.Length; i++)
        {
            _chairs[i].Show(payload, payload.gs.comp[i]);
        }
    }

	void UpdateSlotShift(NineKPayload payload)
	{
		int seatCount = payload.gs.comp.Length;

		int? currentSlot = null;
		if (payload.gs.IsCompetitor(payload.SelfPlayerID, false))
		{
			currentSlot = payload.SelfPlayer.slot;
		}

		if (payload.localChanges.sitSlot != null)
		{
			currentSlot = payload.localChanges.sitSlot;
		}

		if (currentSlot != null)
		{
			virtualSlotShift = (int)currentSlot;
			// Takes the shorter way round. With 9 seats, animated shift 1 and target 7, deltaSlot
			// is 6, which is not under 4.5. The animated value becomes 10 and counts down by 3; 10
			// and 1 give identical positions after wrapping.
			float deltaSlot = virtualSlotShift - virtualSlotShift_Animating;
			if (deltaSlot < 0)
			{
				deltaSlot = seatCount + deltaSlot;
			}

			if (deltaSlot < seatCount / 2f)
			{
				virtualSlotShift_Animating = virtualSlotShift - deltaSlot;
			} else
			{
				virtualSlotShift_Animating = virtualSlotShift + (seatCount - deltaSlot);
			}
		}

		// Only the first call snaps straight to the target without animating.
		if (!instantSnapped)
		{
			virtualSlotShift_Animating = virtualSlotShift;
			UpdatePositions(payload);
			instantSnapped = true;
		}
	}

	void UpdatePositions(NineKPayload payload)
	{
		int seatCount = payload.gs.comp.Length;
		for (int i = 0; i < _chairs.Count; i++)
		{
			// Wraps the chair's offset into [0, seatCount). With 9 seats and the shift at 7, chair
			// 7 gets 0 and chair 6 gets 8.
			float virtualSlot = i - virtualSlotShift_Animating;
			while (virtualSlot < 0)
			{
				virtualSlot = seatCount + virtualSlot;
			}
			virtualSlot %= seatCount;

			Vector2 point = GetPoint(virtualSlot / seatCount);
			_chairs[i].gameObject.transform.localPosition = point;
			_chairs[i].VirtualSlot = virtualSlot;
		}
	}

	Vector2 GetPoint(float value)
	{
		value+=OFFSET;
		if (value > 1 && value < (1 + OFFSET))
		{
			value = value % 1;
		}
		if (value >= (1 + OFFSET))
		{
			value = OFFSET;
		}

		float x = 0, y = 0;
		float th = 0;
		// As value grows, the point moves left along the bottom arc, up the left edge, right along
		// the top arc and down the right edge. virtualSlot 0 becomes OFFSET here and lands at
		// (0,-2) times RADIUS.
		if (value == 0)
		{
			x = 1; y = -1;
		} else if (value > 0 && value < HALFCIRCLELENGTH)
		{
			th = ((value) / (HALFCIRCLELENGTH)) * (-Mathf.PI);
			x = Mathf.Cos(th);
			y = Mathf.Sin(th)-1;
		} else if (value >= HALFCIRCLELENGTH && value <= (HALFCIRCLELENGTH + LINELENGTH))
		{
			x = -1;
			y = ((value - HALFCIRCLELENGTH - LINELENGTH / 2) / (LINELENGTH / 2)) * SIZE;
		} else if (value > (HALFCIRCLELENGTH + LINELENGTH) && value < (HALFCIRCLELENGTH + LINELENGTH + HALFCIRCLELENGTH))
		{
			th = ((value - (HALFCIRCLELENGTH + LINELENGTH)) / (HALFCIRCLELENGTH)) * (-Mathf.PI) + (-Mathf.PI);
			x = Mathf.Cos(th);
			y = Mathf.Sin(th)+1;
		} else if (value >= (HALFCIRCLELENGTH + LINELENGTH + HALFCIRCLELENGTH) && value <= 1f)
		{
			x = 1;
			y = ((value - (HALFCIRCLELENGTH + LINELENGTH + HALFCIRCLELENGTH) - LINELENGTH / 2) / (LINELENGTH / 2)) * -SIZE;
		}
		return (new Vector2(x, y) * RADIUS);
	}
}
