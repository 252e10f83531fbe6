/*
 * Tracks a pool of nanodust and a set of upgrade flags, each of which spends or refunds a fixed
 * cost when toggled, and loads or saves that state as XML. There are two prerequisite chains:
 * smart_shot needs auto_shot, and high_shot_power needs med_shot_power, which needs
 * low_shot_power. Turning off a lower flag first turns off the flag that depends on it. Every
 * change to the amount used goes through one property, which rejects overspending and notifies
 * registered observers with the remaining amount.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections;
using UnityEngine;

[XmlRoot("Subsystems")]
public class SubsystemStatus
{
    // NanoDust Tracking
    public float total_nanodust = 20f;
    /// <summary>
    /// Assigned only inside the used_nanodust setter, so the limit check and observer calls run on
    /// every change.
    /// </summary>
    private float _used_nanodust = 0f;
    [XmlIgnore()]
    private ArrayList nanodustObservers = new ArrayList();

    // Required settings
    private bool _auto_shot = true;

    // Other auto nanodust settings
    private bool _low_shot_power = true;

    // NanoDust usage settings
    [XmlIgnore()] public float auto_shot_nanodust_cost = 5f;
    [XmlIgnore()] public float smart_shot_nanodust_cost = 5f;
    
    [XmlIgnore()] public float low_shot_power_nanodust_cost = 5f;
    [XmlIgnore()] public float med_shot_power_nanodust_cost = 5f;
    [XmlIgnore()] public float high_shot_power_nanodust_cost = 5f;
    
    private bool _smart_shot = false;
    private bool _med_shot_power = false;
    private bool _high_shot_power = false;
    
    public interface INanoDustObserver
    {
        void OnNanoDustChange(float nanodust);
    }
    
    public class NotEnoughNanoDust : Exception
    {
        public NotEnoughNanoDust() { }
    }
    public class PrereqNotMet : Exception
    {
        public PrereqNotMet() { }
    }
    
    public static string getLoadSaveFilename()
    {
        return Path.Combine(Application.persistentDataPath, "subsystems.xml");
    }
    
    /// <summary>
    /// Returns a fresh default instance when the file or isolated storage is missing. Any other
    /// exception is rethrown with its original stack.
    /// </summary>
    public static SubsystemStatus Load()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(SubsystemStatus));
        
        SubsystemStatus saved;
        
        try
        {
            using (FileStream fs = new FileStream(getLoadSaveFilename(), FileMode.Open))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are rejected, and no external resources are resolved while the save file is
                // read.
                settings.ProhibitDtd = true;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(fs, settings))
                {
                    // XmlSerializer fills public properties through their setters, so loaded flags
                    // go through the same cost and prerequisite logic as toggles made at runtime.
                    saved = serializer.Deserialize(reader) as SubsystemStatus;
                }
            }
        }
        catch (Exception e)
        {
            if (e is FileNotFoundException || e is IsolatedStorageException)
            {
                saved = new SubsystemStatus();
            }
            else
            {
                throw;
            }
        }
        
        return saved;
    }
    
    public void Save()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(SubsystemStatus));
        // FileMode.Create truncates any existing save before writing to it.
        using (FileStream fs = new FileStream(getLoadSaveFilename(), FileMode.Create))
        {
            serializer.Serialize(fs, this);
        }
    }

    [XmlIgnore()]
    public float used_nanodust 
    {
        get
        {
            return _used_nanodust;
        }
        set
        {
            // The check comes before assignment, so on overspend nothing changes and no observer
            // is called. Only the upper bound is checked. Example: with total 20 and used 15,
            // adding 5 gives 20 and passes, while adding another 5 gives 25 and throws.
            if (value > total_nanodust)
            {
                throw new NotEnoughNanoDust();
            }
            
            _used_nanodust = value;
            foreach(INanoDustObserver observer in nanodustObservers)
            {
                Debug.Log("Calling Observer");
                // Observers receive the remaining amount, which is total_nanodust minus the new
                // used value.
                observer.OnNanoDustChange(total_nanodust - used_nanodust);
            }
        }
    }
    
    [XmlIgnore()]
    public float nanodust
    {
        get
        {
            return total_nanodust - used_nanodust;
        }
    }
    
    public void AddNanoDustObserver(INanoDustObserver observer)
    {
        Debug.Log("Adding Observer: " + observer);
        nanodustObservers.Add(observer);
    }
    
    public bool auto_shot
    {
        get
        {
            return _auto_shot;
        }
        set
        {
            // Setting the current value again does nothing, so a cost is never charged or refunded
            // twice.
            if (value == _auto_shot)
            {
                return;
            }
            if (value)
            {
                // used_nanodust is raised before the flag is set, so a NotEnoughNanoDust throw
                // leaves the flag false.
                used_nanodust += auto_shot_nanodust_cost;
                _auto_shot = true;
            } 
            else 
            {
                // The dependent smart_shot is switched off and refunded first; then auto_shot's
                // own cost is refunded.
                smart_shot = false;
                used_nanodust -= auto_shot_nanodust_cost;
                _auto_shot = false;
            }
        }
    }
    
    public bool smart_shot
    {
        get
        {
            return _smart_shot;
        }
        set
        {
            if (value == _smart_shot)
            {
                return;
            }
            if (value)
            {
                // Throws PrereqNotMet without spending anything when auto_shot is off.
                if (!auto_shot)
                {
                    throw new PrereqNotMet();
                }
                used_nanodust += smart_shot_nanodust_cost;
                _smart_shot = true;
            } 
            else 
            {
                used_nanodust -= smart_shot_nanodust_cost;
                _smart_shot = false;
            }
        }
    }

    public bool low_shot_power
    {
        get
        {
            return _low_shot_power;
        }
        set
        {
            if (value == _low_shot_power)
            {
                return;
            }
            if (value)
            {
                used_nanodust += low_shot_power_nanodust_cost;
                _low_shot_power = true;
            } 
            else 
            {
                // Disabling cascades down the chain: med_shot_power turns off high_shot_power
                // first, so the refunds happen in the order high, med, low.
                med_shot_power = false;
                used_nanodust -= low_shot_power_nanodust_cost;
                _low_shot_power = false;
            }
        }
    }
    
    public bool med_shot_power
    {
        get
        {
            return _med_shot_power;
        }
        set
        {
            if (value == _med_shot_power)
            {
                return;
            }
            if (value)
            {
                if (!low_shot_power)
                {
                    throw new PrereqNotMet();
                }
                used_nanodust += med_shot_power_nanodust_cost;
                _med_shot_power = true;
            } 
            else 
            {
                high_shot_power = false;
                used_nanodust -= med_shot_power_nanodust_cost;
                _med_shot_power = false;
            }
        }
    }
    
    public bool high_shot_power
    {
        get
        {
            return _high_shot_power;
        }
        set
        {
            if (value == _high_shot_power)
            {
                return;
            }
            if (value)
            {
                // Requires med_shot_power, and charges the cost only after that check passes.
                if (!med_shot_power)
                {
                    throw new PrereqNotMet();
                }
                used_nanodust += high_shot_power_nanodust_cost;
                _high_shot_power = true;
            } 
            else 
            {
                used_nanodust -= high_shot_power_nanodust_cost;
                _high_shot_power = false;
            }
        }
    }
}
