/*
 * Moves a 2D rigidbody player from input on the owning client, with a raycast ground check that
 * gates jumping and footstep sounds. Update runs on every instance, while FixedUpdate acts only
 * for the local player.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerMovement : NetworkBehaviour
{
    public float speed = 6.0f;
    public float jumpPower = 8.0f;

    public AudioClip footstep;

    Rigidbody2D rb2d;
    Animator anim;
    SpriteRenderer spriteRenderer;
    AudioSource ASource;

    Vector2 lastPosition;
    int direction = 1;

    bool grounded = false;

    void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
        ASource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // lastPosition moves only when a step plays, so a step sounds after 1.3 units of grounded
        // travel; distance covered in the air is kept and can trigger a step on landing.
        if (Vector2.Distance(lastPosition, transform.position) >= 1.3f)
        {
            if (grounded)
            {
                AudioSource.PlayClipAtPoint(footstep, transform.position);
                lastPosition = transform.position;
            }
        }

        // A 0.05-unit downward ray starting half a unit below the pivot; grounded ends as the
        // verdict of the last hit, true only if it belongs to another object.
        RaycastHit2D[] groundDetection = Physics2D.RaycastAll(transform.position + Vector3.down / 2f, Vector2.down, 0.05f);
        grounded = false;
        for (int i = 0; i < groundDetection.Length; i++)
        {
            if (groundDetection[i].transform.gameObject != this.gameObject)
            {
                grounded = true;
            }
            else
            {
                grounded = false;
            }
        }
    }

    void FixedUpdate()
    {
        if (!isLocalPlayer)
            return;

        //Horizontal movement
        float h = Input.GetAxis("Horizontal") * speed;
        // Keeps the current vertical velocity so gravity carries over; input replaces only x.
        Vector2 newVelocity = new Vector2(h, rb2d.velocity.y);

        //Left and right movement
        if (h > 0)
        {
            anim.SetInteger("direction", 1);
        }
        else if (h < 0)
        {
            anim.SetInteger("direction", -1);
        }
        else
        {
            anim.SetInteger("direction", 0);
        }

        //Jumping movement
        if (Input.GetAxis("Vertical") > 0)
        {
            if (grounded)
            {
                newVelocity.y = jumpPower;
            }
        }

        rb2d.velocity = newVelocity;
    }
}
