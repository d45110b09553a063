/*
 * Controls the pillar's shield. A supercharged player hitting it ends their supercharge and drops
 * the shield for downTime seconds, during which MasterAI threat is maximized; afterwards the
 * shield returns and a new energy station objective is created, unless the pillar has died. Update
 * animates the shield height in its material and keeps it permanently down once pillar health
 * reaches zero.
 */
using UnityEngine;
using System.Collections;

public class VotePillarShield : MonoBehaviour
{

    /// <summary>
    /// Static and set elsewhere; when present it is marked successful on every supercharged hit.
    /// </summary>
    public static Objective disableWithSuperchargeObjective = null;

    float effectHeight = 26f;
    [Tooltip("Shield down time")]
    public float downTime = 5f;

    public VotePillar pillar;

    int hitsNeeded = 0;

    public Collider shieldCollider;

    public Renderer shieldRenderer;

    public SoundEffect onHitSound;
    public SoundEffect onDeactivateSound;
    public SoundEffect onActivateSound;

    private bool isDown = false;

    void Start()
    {
        // The inspector value is replaced by the current level's difficulty setting, so only the
        // difficulty data decides the down time.
        downTime = Session.current.currentLevel.difficultyInfo.votePillarShieldDownTime;
    }

    void Update()
    {
        // Eases the shader height toward 170 while down and 26 while up, at twenty times the frame
        // time.
        effectHeight = Mathf.Lerp(effectHeight, isDown ? 170f : 26f, Time.deltaTime * 20f);
        shieldRenderer.material.SetFloat("_Height", effectHeight);
        // Once the pillar is dead the shield is forced down every frame, so it stays down for
        // good.
        if (pillar.health <= 0)
        {
            shieldCollider.enabled = false;
            isDown = true;
        }
    }

    void OnCollisionEnter(Collision data)
    {
        var playerController = data.gameObject.GetComponent<PlayerController>();
        if (playerController && playerController.isSupercharged)
        {
            hitsNeeded--;
            playerController.EndSupercharge();

            if (onHitSound.hasClip)
            {
                onHitSound.Play(data.contacts[0].point);
            }

            if (null != disableWithSuperchargeObjective)
            {
                disableWithSuperchargeObjective.status = Objective.ObjectiveStatus.Success;
            }
            StartCoroutine(DropShield(downTime));
        }
    }

    IEnumerator DropShield(float time)
    {
        shieldCollider.enabled = false;
        isDown = true;
        
        if (onDeactivateSound.hasClip)
        {
            onDeactivateSound.Play(transform.position);
        }
        // No threat boost once the pillar is dead.
        if (pillar.health > 0)
        {
            MasterAI.Instance.MaximizeThreat(downTime);
        }

        yield return new WaitForSeconds(time);

        // Skipped if the pillar died during the wait, leaving the shield down.
        if (pillar.health > 0)
        {
            shieldCollider.enabled = true;
            if (onActivateSound.hasClip)
            {
                onActivateSound.Play(transform.position);
            }

            hitsNeeded = Game.Instance.activePlayerCount >= 3 ? 2 : 1;
            isDown = false;

            EnergyStation.CreateObjective();
        }
    }
}
