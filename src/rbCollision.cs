/*
 * Plays impact sounds when this body collides and drains the player's energy on hard non-floor
 * hits. OnCollisionEnter compares the relative impact speed against MainGame.rbSpeed and the
 * collider's "Floor" tag, then calls one of the two sound players. It reads and writes static
 * state on MainGame (rbSpeed, playerEnergy, settingMusic). RandomInt supplies the clip choice for
 * both players.
 */
using UnityEngine;

public class rbCollision : MonoBehaviour {

    public AudioSource sfxHit1;
    public AudioSource sfxHit2;
    public AudioSource sfxHit3;
    public AudioSource sfxHit4;
    public AudioSource sfxHit5;
    public AudioSource sfxHit6;
    public AudioSource sfxHit7;
    public AudioSource sfxHit8;
    public AudioSource sfxHit9;

    public AudioSource sfxHitGround1;
    public AudioSource sfxHitGround2;
    public AudioSource sfxHitGround3;
    public AudioSource sfxHitGround4;
    public AudioSource sfxHitGround5;
    
    public Rigidbody rb;

    private int lastPlaySFX;

    private void OnCollisionEnter(Collision collision) {
        // Floor hits need more than rbSpeed + 2. With rbSpeed 10, a floor impact must exceed 12.
        if (collision.relativeVelocity.magnitude > MainGame.rbSpeed + 2 && collision.collider.CompareTag("Floor")) {
            PlayHitFloorSound();
        }
        // Other colliders need only more than rbSpeed - 2 (8 in the example above). The tag tests
        // exclude each other, so at most one branch runs.
        if (collision.relativeVelocity.magnitude > MainGame.rbSpeed - 2 && !collision.collider.CompareTag("Floor")) {
            // Below 4 on z it counts as a real hit and costs 10 energy, clamped at zero (7 becomes
            // 0). Otherwise it only plays a floor sound.
            if (rb.velocity.z < 4) {
                PlayHitSound();

                if (MainGame.playerEnergy >= 10) {
                    MainGame.playerEnergy -= 10;
                } else {
                    MainGame.playerEnergy = 0;
                }
            } else {
                PlayHitFloorSound();
            }
        }
    }
    
    private void PlayHitSound() {
        // When settingMusic is 3, no sound plays, but the caller still deducts energy.
        if (MainGame.settingMusic != 3) {
            int rand = RandomInt(9) + 1;

            // Rerolls so the same clip never plays twice in a row. lastPlaySFX starts at 0, so the
            // first roll is always accepted.
            while (lastPlaySFX == rand) {
                rand = RandomInt(9) + 1;
            }

            lastPlaySFX = rand;
            switch (rand) {
            case 1:
                // If the chosen clip is still playing, nothing plays and no other clip is tried.
                if (!sfxHit1.isPlaying) {
                    sfxHit1.Play();
                }
                break;
            case 2:
                if (!sfxHit2.isPlaying) {
                    sfxHit2.Play();
                }
                break;
            case 3:
                if (!sfxHit3.isPlaying) {
                    sfxHit3.Play();
                }
                break;
            case 4:
                if (!sfxHit4.isPlaying) {
                    sfxHit4.Play();
                }
                break;
            case 5:
                if (!sfxHit5.isPlaying) {
                    sfxHit5.Play();
                }
                break;
            case 6:
                if (!sfxHit6.isPlaying) {
                    sfxHit6.Play();
                }
                break;
            case 7:
                if (!sfxHit7.isPlaying) {
                    sfxHit7.Play();
                }
                break;
            case 8:
                if (!sfxHit8.isPlaying) {
                    sfxHit8.Play();
                }
                break;
            case 9:
                if (!sfxHit9.isPlaying) {
                    sfxHit9.Play();
                }
                break;
            }
        }
    }
    
    private void PlayHitFloorSound() {
        if (MainGame.settingMusic != 3) {
            switch (RandomInt(5) + 1) {
            case 1:
                // Floor clips restart even if already playing and may repeat.
                sfxHitGround1.Play();
                break;
            case 2:
                sfxHitGround2.Play();
                break;
            case 3:
                sfxHitGround3.Play();
                break;
            case 4:
                sfxHitGround4.Play();
                break;
            case 5:
                sfxHitGround5.Play();
                break;
            }
        }
    }
    
    /// <summary>
    /// Returns 0 to maxCount - 1 as the remainder of a random float. For 123456.7 with 9:
    /// floor(13717.41) is 13717, 13717 × 9 is 123453, and the remainder 3.7 floors to 3.
    /// </summary>
    private int RandomInt(int maxCount) {
        float i = Random.Range(0.0f, 1000000);
        float intPart = Mathf.Floor(i / maxCount);
        i -= intPart * maxCount;

        return Mathf.RoundToInt(Mathf.Floor(i));
    }

}
