/*
 * Carries one heal's amount, giver and receiver; the constructor leaves bindSkill null.
 */
using UnityEngine;

public class Treat {
    public float value;
    public Character source;
    public Character target;
    public ActiveSkill bindSkill;

    public Treat(float value, Character source, Character target) {
        this.value = value;
        this.source = source;
        this.target = target;
    }
}
