/*
 * Runs a one-time set of Unity physics queries from this object's position in Start and reports
 * each result with Debug.Log or Debug.LogError. It runs a linecast to _aim on the Enemy layer, two
 * downward raycasts, a RaycastAll, an upward Enemy-layer raycast with hit details, and an overlap
 * sphere that turns nearby enemies red. Update does nothing, so every query runs only once per
 * enabled instance.
 */
using UnityEngine;

public class RayTest : MonoBehaviour {
    public Transform _aim;

	// Use this for initialization
	void Start () {
        Debug.DrawLine(transform.position, _aim.position, Color.red, 5f);

        //射线拾取
        bool lineHit = Physics.Linecast(transform.position, _aim.position, 1 << LayerMask.NameToLayer("Enemy"));
        if (lineHit)
        {
            Debug.Log("碰撞");
        }
        else
        {
            Debug.Log("未碰撞");
        }

        //方向向下
        Vector3 fwd = transform.TransformDirection(-Vector3.up);
        bool fwdHit = Physics.Raycast(transform.position, fwd, 10);
        if (fwdHit)
        {
            Debug.LogError("fwd碰撞");
        }
        else
        {
            Debug.LogError("fwd未碰撞");
        }

        //使用RayCast()来拾取
        RaycastHit hit;
        bool isHit = Physics.Raycast(transform.position, -Vector3.up, out hit);
        if (isHit)
        {
            Debug.Log("碰撞");
            Debug.Log("距离：" + hit.distance);
            Debug.Log("物体：" + hit.collider.gameObject.name);
        }
        else
        {

        }

        //RayCastAll()使用
        RaycastHit[] allHit = Physics.RaycastAll(transform.position, -Vector3.up, 100);
        for (int i = 0; i < allHit.Length; i++)
        {
            Debug.Log("发生也碰撞");
            RaycastHit hit1 = allHit[i];
            Debug.Log("被碰撞的物体是:" + hit1.collider.gameObject.name);
        }
        RaycastHit upHitInfo;
        bool upHit = Physics.Raycast(transform.position, transform.up, out upHitInfo, 10000f, 1 << LayerMask.NameToLayer("Enemy"));
        // With no duration argument the ray is drawn for one frame, unlike the five-second line
        // drawn at the start.
        Debug.DrawRay(transform.position, transform.up * 10000f, Color.red);
        if (upHit)
        {
            Debug.Log("发生了碰撞");
            Debug.Log("距离是: " + upHitInfo.distance);
            Debug.Log("被碰撞的物体是:" + upHitInfo.collider.gameObject.name);
        }


        Collider[] nearColliders = Physics.OverlapSphere(transform.position, 1, (1 << LayerMask.NameToLayer("Enemy")));
        if (nearColliders.Length > 0)
        {
            foreach (var item in nearColliders)
            {
                // Each collider's GameObject needs a Renderer; reading .material gives that
                // renderer its own material instance, so only these objects turn red.
                item.gameObject.GetComponent<Renderer>().material.color = Color.red;
            }
        }


        var colliderBuffer = new Collider[10];
        // Writes at most 10 colliders into the reused buffer instead of allocating a new array,
        // and returns how many slots were filled.
        Physics.OverlapSphereNonAlloc(transform.position, 10, colliderBuffer);


    }
	
	// Update is called once per frame
	void Update ()
    {     
        
	}

    void add(out int value)
    {
        value = 32;
    }

}
