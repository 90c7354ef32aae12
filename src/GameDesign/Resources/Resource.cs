/*
 * An amount of something the player holds, optionally capped by max. Add and Set clamp the result
 * through a ResourceChangeRecord and raise onGain or onLose for a real change, then onChangeAmount;
 * setting max raises onChangeMax with the old and new caps.
 */
using System;

namespace Galnefen.GameDesign.Resources
{
    public class Resource
    {
        public bool hasMax;
        public bool canGoPastMax;
        public bool canGoNegative;

        public int amount { get; private set; }
        public int startAmount { get; }

        int _max;
        public int max
        {
            get => _max;
            set
            {
                var oldMax = _max;
                _max = value;
                onChangeMax?.Invoke(oldMax, value);
            }
        }

        public float percent => hasMax && max != 0 ? (float)amount / max : 0f;

        public event Action<ResourceChangeRecord> onGain;
        public event Action<ResourceChangeRecord> onLose;
        public event Action<ResourceChangeRecord> onChangeAmount;
        public event Action<int, int> onChangeMax;

        public Resource(int startAmount, int max = 0)
        {
            hasMax = max > 0;
            _max = max;
            this.startAmount = startAmount;
            amount = startAmount;
        }

        public ResourceChangeRecord Add(int change)
        {
            return Apply(new ResourceChangeRecord(this, amount, change));
        }

        public ResourceChangeRecord Set(int value)
        {
            var record = new ResourceChangeRecord(this, amount) { resultAmount = value };
            record.CalculateChangeAmount();
            return Apply(record);
        }

        ResourceChangeRecord Apply(ResourceChangeRecord record)
        {
            amount = record.resultAmount;
            if (record.changeAmount > 0) onGain?.Invoke(record);
            else if (record.changeAmount < 0) onLose?.Invoke(record);
            onChangeAmount?.Invoke(record);
            return record;
        }
    }
}
