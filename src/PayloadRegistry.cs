/*
 * Keeps the newest accepted server payload and the one before it, each with its raw JSON, and
 * announces every change. Callers run IsValid and then Save. Save shifts current into previous and
 * broadcasts. Broadcast can also be called on its own to replay the stored pair to listeners.
 */
using System;
using UnityEngine;

public class PayloadRegistry
{
    public delegate void PayloadChangedDelegate(Change args);

    public class Change : EventArgs
    {
        public GambitPayload before;
        public GambitPayload after;

        public string rawBefore;
        public string rawAfter;
    }

    public event PayloadChangedDelegate ServerPayloadChanged;
    public string CurrentPayloadRaw { get; private set; }
    public string PreviousPayloadRaw { get; private set; }

    public GambitPayload CurrentPayload { get; private set; }
    public GambitPayload PreviousPayload { get; private set; }


    /// <summary>
    /// Versions must rise strictly, while the first payload is always accepted. For example, with 7
    /// stored, 6 and 7 are rejected and 8 is accepted.
    /// </summary>
    public bool IsValid(GambitPayload newPayload, string raw)
    {
        if (this.CurrentPayload != null
                    && newPayload.GameStateVersion <= this.CurrentPayload.GameStateVersion)
        {
            Debug.LogWarning("server state rejected, got v" + newPayload.GameStateVersion + " but current received is " + this.CurrentPayload.GameStateVersion + "\n" + raw);
            return false;
        }
        return true;
    }

    public void Save(GambitPayload newPayload, string raw)
    {
        Debug.Log("   [Receive] '" + newPayload.en + "' v:" + newPayload.GameStateVersion + "\n" + raw);
        // Payloads and raw strings shift together, so before, after, rawBefore and rawAfter always
        // describe the same pair.
        this.PreviousPayload = this.CurrentPayload;
        this.CurrentPayload = newPayload;
        this.PreviousPayloadRaw = this.CurrentPayloadRaw;
        this.CurrentPayloadRaw = raw;
        this.Broadcast();
    }


    /// <summary>
    /// Returns false when nobody listens or before the first Save. After the first Save, before and
    /// rawBefore are null.
    /// </summary>
    public bool Broadcast()
    {
        if (this.ServerPayloadChanged == null)
        {
            return false;
        }

        if (this.CurrentPayload == null)
        {
            return false;
        }

        this.ServerPayloadChanged(new Change
        {
            before = this.PreviousPayload,
            after = this.CurrentPayload,

            rawBefore = this.PreviousPayloadRaw,
            rawAfter = this.CurrentPayloadRaw,
        });

        return true;
    }
}
