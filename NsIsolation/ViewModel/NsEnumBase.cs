/*
 * Pairs an enum value with a display name for use in lists, returning the name from ToString. Each
 * subclass fills the name in its constructor, from a resource string or from the enum's
 * description.
 */
using MiriLia.NsUtility;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class NsEnumBase<T>
    {
        /// <summary>
        /// Visible unless set otherwise; the property only stores the value.
        /// </summary>
        private bool _isVisible = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public NsEnumBase(T type)
        {
            this.Id = type;
            // Empty until a subclass sets it, so the base alone displays as an empty string.
            this.Name = string.Empty;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public T Id { get; set; }
        public string Name { get; set; }

    }

    public class NsPartitionType : NsEnumBase<MiriLia.NsUtility.PartitionType>
    {
        public NsPartitionType(MiriLia.NsUtility.PartitionType type): base(type)
        {
            // For a value X the key is "PartitionTypeX".
            string key = $"PartitionType{type}";
            this.Name = ResourceDictionaries.Utility.LoadString(key);
        }

    }

    public class NsNoiseType : NsEnumBase<MiriLia.NsUtility.NoiseType>
    {
        public NsNoiseType(MiriLia.NsUtility.NoiseType type) : base(type) 
        {
            // For a value X the key is "XLabel".
            string key = $"{type}Label";
            this.Name = ResourceDictionaries.Utility.LoadString(key);
        }
    
    }

    public class NsSpectreType : NsEnumBase<MiriLia.NsUtility.SpectreType>
    {
        public NsSpectreType(MiriLia.NsUtility.SpectreType type) : base(type) 
        { 
            this.Name = EnumExtension.ToDescription(type);
        }
    }

    public class NsEquipmentType : NsEnumBase<MiriLia.NsUtility.PlantClass>
    {
        public NsEquipmentType(MiriLia.NsUtility.PlantClass type) : base(type) 
        { 
            this.Name = EnumExtension.ToDescription(type);
        }
    }

}
