/*
 * Tracks one damage marker on a ship side as a health value clamped to 0..1, and shows it through
 * a tk2dSprite cloned from a template. Setting health picks a sprite frame by health band and
 * side, and hides the sprite at full health. Until InitSprite runs, health changes only store the
 * value. The parameterless constructor leaves the sprite null.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlType("ShipDamage")]
public class ShipDamage {
    public Side side;
    [XmlIgnore]
    public tk2dSprite sprite;
    /// <summary>
    /// Starts at full health, so a new instance reports zero damage.
    /// </summary>
    float _health = 1.0f;
    

    public enum Side {
        Left,
        Right
    }
    public ShipDamage(){}

    public ShipDamage(Transform damage_template, Side side, Vector3 position, Transform parent_transform) {
        InitSprite(damage_template, position, parent_transform);
        this.side = side;
        health = 1.0f;
    }

    public float damage {
        get {
            // Example: health 0.3 gives damage 0.7.
            return 1.0f - _health;
        }
    }

    public float health {
        get {
            return _health;
        }
        set {
            _health = value;
            // Clamping comes first, so the bands below only see 0..1; for example, -0.2 becomes 0.
            if (_health < 0)
                _health = 0;
            if (_health > 1)
                _health = 1;
            // With no sprite, only the stored value changes.
            if (sprite == null)
                return;

            if (_health == 1.0f) {
                sprite.gameObject.SetActive(false);
            } else {
                sprite.gameObject.SetActive(true);
                // Bands: from 0.7 up to below 1, from 0.4 up to below 0.7, and below 0.4 down to
                // 0.
                if (_health >= 0.7f) {
                    if (side == Side.Left) {
                        sprite.SetSprite("BuddySheet/34");
                    } else {
                        sprite.SetSprite("BuddySheet/33");
                    }
                } else if ((_health >= 0.4f) && (_health < 0.7f)) {
                    if (side == Side.Left) {
                        sprite.SetSprite("BuddySheet/44");
                    } else {
                        sprite.SetSprite("BuddySheet/43");
                    }
                } else {
                    if (side == Side.Left) {
                        sprite.SetSprite("BuddySheet/54");
                    } else {
                        sprite.SetSprite("BuddySheet/53");
                    }
                }
            }
        }
    }

    public Vector2 position {
        get {
            if (sprite == null)
                return Vector2.zero;
            return sprite.transform.position;
        }
    }
    public void InitSprite(Transform damage_template, Vector3 position, Transform parent_transform) {
        Transform sprite_transform = (Transform)GameObject.Instantiate(damage_template, position, damage_template.rotation);
        sprite_transform.parent = parent_transform;
        sprite = sprite_transform.GetComponent<tk2dSprite>();
        sprite.gameObject.SetActive(false);
        // Passing the current value back through the setter applies it to the new sprite, showing
        // it when health is below full.
        health = health;
    }
}
