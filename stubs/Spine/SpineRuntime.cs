// Stand-in for the Spine runtime (namespace Spine): skeletons, skins, bones, slots, attachments and the
// animation state with its tracks. A plain stand-in for a renderer: there is no skeleton art here, so a
// skeleton keeps the skins, slots and animations it is asked for by name (an animation lasts
// Animation.DefaultDuration), has placeholder bones at its origin (root and the ones the game follows), and draws nothing. Tracks advance as the owning
// component updates: a queued animation takes over when the one before it ends, as in Spine.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        readonly Dictionary<string, Skin> _skins = new Dictionary<string, Skin>();
        readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();
        internal readonly List<string> slotNames = new List<string>();

        public Skin FindSkin(string skinName)
        {
            if (!_skins.TryGetValue(skinName, out var skin)) _skins[skinName] = skin = new Skin(skinName);
            return skin;
        }

        public Animation FindAnimation(string animationName)
        {
            if (!_animations.TryGetValue(animationName, out var a))
                _animations[animationName] = a = new Animation(animationName, Animation.DefaultDuration);
            return a;
        }

        internal int SlotIndex(string slotName)
        {
            int i = slotNames.IndexOf(slotName);
            if (i >= 0) return i;
            slotNames.Add(slotName);
            return slotNames.Count - 1;
        }
    }

    public class Skeleton
    {
        readonly List<Slot> _slots = new List<Slot>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
            Bones = new List<Bone>();
            foreach (var name in PlaceholderBones) Bones.Add(new Bone(new BoneData(name)));
        }

        /// <summary>The placeholder skeleton's bones, all at its origin: the root and the ones the game follows.</summary>
        static readonly string[] PlaceholderBones = { "root", "Head", "Body", "Cat_Bone" };

        public SkeletonData Data { get; }

        /// <summary>The placeholder's bones; real ones would come from the skeleton art.</summary>
        public List<Bone> Bones { get; }

        public Skin Skin { get; set; }

        public bool FlipX { get; set; }

        /// <summary>The tint, white by default; the stand-in keeps it and draws nothing.</summary>
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public void SetSkin(string skinName)
        {
            Skin = Data.FindSkin(skinName);
        }

        public void SetSkin(Skin newSkin)
        {
            Skin = newSkin;
        }

        public int FindSlotIndex(string slotName)
        {
            return Data.SlotIndex(slotName);
        }

        public Slot FindSlot(string slotName)
        {
            int i = FindSlotIndex(slotName);
            while (_slots.Count <= i) _slots.Add(new Slot(Data.slotNames[_slots.Count]));
            return _slots[i];
        }

        /// <summary>Puts slots back to their setup attachments; the stand-in draws none, so nothing changes.</summary>
        public void SetSlotsToSetupPose()
        {
        }

        /// <summary>Puts bones back to their setup pose; the stand-in's root bone never moves.</summary>
        public void SetBonesToSetupPose()
        {
        }
    }

    public class Skin
    {
        readonly Dictionary<(int, string), Attachment> _attachments = new Dictionary<(int, string), Attachment>();

        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            _attachments[(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            return _attachments.TryGetValue((slotIndex, name), out var a) ? a : null;
        }

        public void Append(Skin source)
        {
            foreach (var kv in source._attachments) _attachments[kv.Key] = kv.Value;
        }

        public void Clear()
        {
            _attachments.Clear();
        }
    }

    public class Attachment
    {
        public Attachment(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class BoneData
    {
        public BoneData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Bone
    {
        public Bone(BoneData data)
        {
            Data = data;
        }

        public BoneData Data { get; }

        public float WorldX { get; set; }

        public float WorldY { get; set; }
    }

    public class Slot
    {
        public Slot(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public class Animation
    {
        /// <summary>Length, in seconds, of an animation the stand-in knows only by name.</summary>
        public const float DefaultDuration = 1f;

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }

        public float Duration { get; set; }
    }

    public class AnimationStateData
    {
        readonly Dictionary<(string, string), float> _mixes = new Dictionary<(string, string), float>();

        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get; }

        public float DefaultMix { get; set; }

        public void SetMix(string fromName, string toName, float duration)
        {
            _mixes[(fromName, toName)] = duration;
        }

        internal float GetMix(Animation from, Animation to)
        {
            return _mixes.TryGetValue((from.Name, to.Name), out var d) ? d : DefaultMix;
        }
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        internal bool loop;
        /// <summary>Track time of the entry before this one at which this one takes over.</summary>
        internal float delay;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            this.loop = loop;
        }

        public Animation Animation { get; }

        public float TrackTime { get; set; }
    }

    public class AnimationState
    {
        readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public AnimationStateData Data { get; }

        public float TimeScale { get; set; } = 1f;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
        }

        /// <summary>Plays the animation now on the track, dropping what was playing and queued there.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(Data.SkeletonData.FindAnimation(animationName), loop);
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Queues the animation after the last one on the track. A delay of 0 or less means: when the
        /// one before ends (the end of its current loop if it loops), less the mix, plus the delay.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            while (last.next != null) last = last.next;
            var entry = new TrackEntry(Data.SkeletonData.FindAnimation(animationName), loop);
            if (delay <= 0)
            {
                float duration = last.Animation.Duration;
                if (duration != 0)
                {
                    delay += last.loop ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime);
                    delay -= Data.GetMix(last.Animation, entry.Animation);
                }
                else delay = last.TrackTime;
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        /// <summary>Advances every track by delta seconds (times TimeScale); a queued entry takes over once
        /// the track time of the one before it reaches its delay.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < _tracks.Count; i++)
            {
                var current = _tracks[i];
                if (current == null) continue;
                current.TrackTime += delta;
                while (current.next != null && current.TrackTime >= current.next.delay)
                {
                    var next = current.next;
                    next.TrackTime += current.TrackTime - next.delay;
                    current.next = null;
                    _tracks[i] = current = next;
                }
            }
        }
    }
}
