/*
 * Serializable weapon settings together with firing state. Reset must supply the firing points
 * before Fire is called. Fire cycles through the points, spawns a copy of m_projectile at the
 * current point, stamps it with source, target and team, and records the time that CooldownLeft
 * measures from. Fire itself does not check the cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Weapon {

    public Projectile m_projectile;
    public float m_cooldownInterval = 1.5f;

    private float m_lastFireTime;
    private List<FiringPoint> m_firingPoints;
    private int m_firingPointIndex;

    public Projectile Fire(GameObject source, Team team, Targetable target) {
        FiringPoint firePoint = m_firingPoints[m_firingPointIndex];
        // With three points the index runs 0, 1, 2, 0.
        m_firingPointIndex = (m_firingPointIndex + 1) % m_firingPoints.Count;

        var projectile = (Projectile) GameObject.Instantiate(m_projectile,
            firePoint.transform.position, firePoint.transform.rotation);
        m_lastFireTime = Time.time;
        projectile.Source = source;
        projectile.Target = target;
        projectile.Team = team;

        return projectile;
    }

    public void Reset(List<FiringPoint> firingPoints) {
        // Backdating the last shot by one interval makes CooldownLeft zero, so the weapon is ready
        // at once.
        m_lastFireTime = -m_cooldownInterval;
        m_firingPoints = firingPoints;
        m_firingPointIndex = 0;
    }

    public float CooldownLeft() {
        // With an interval of 1.5, a shot at 10.0 and a current time of 10.4, this gives 1.1; from
        // 11.5 on it is 0.
        return Mathf.Max(m_cooldownInterval - (Time.time - m_lastFireTime), 0);
    }

    public bool CanFire {
        get { return CooldownLeft() <= 0.0f; }
    }
}
