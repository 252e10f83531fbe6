/*
 * Runs a two-part cutscene around a planet object. Start fades the camera in, sets a slow spin and
 * fetches the TextBubble. OnEnable runs the intro on the first enable and the destruction outro on
 * every later one. The intro ends by deactivating the parent, so the parent's next activation is
 * what starts the outro. The outro breaks the facility apart, sends debris and a falling ship off
 * with iTween, prints ship status lines, fades to black and loads the tutorial scene.
 */
using UnityEngine;
using System.Collections;

public class PlanetController : MonoBehaviour
{
    public GameObject activate_on_end;
    public GameObject facility;
    public GameObject facility_left_half;
    public GameObject facility_right_half;
    public GameObject[] debris;
    public GameObject falling_ship;
    public AudioSource engine_noise;
 
    private TextBubble bubble;
    /// <summary>
    /// True until the first OnEnable; it chooses which coroutine OnEnable starts.
    /// </summary>
    private bool intro = true;

    void Start () {
        iTween.CameraFadeAdd(iTween.CameraTexture(Color.black));
        iTween.CameraFadeFrom(1, 2);
        
        Hashtable ht = new Hashtable();
        // iTween RotateBy amounts are fractions of a full turn, so 0.05 on z is 18 degrees spread
        // over 30 seconds.
        ht.Add("amount", new Vector3(0f, 0f, 0.05f));
        ht.Add("easetype", iTween.EaseType.linear);
        ht.Add("time", 30f);
        iTween.RotateBy(gameObject, ht);
        bubble = gameObject.GetComponent<TextBubble>();
    }
    
    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so bubble is still null here. The
    /// 2-second wait at the top of PlanetSceneIn lets Start assign it before it is used.
    /// </summary>
    private void OnEnable() {
        if (intro) {
            StartCoroutine(PlanetSceneIn());
            intro = false;
        }
        else {
            StartCoroutine(PlanetSceneOut());
        }
    }
    
    private IEnumerator PlanetSceneIn() {
        yield return new WaitForSeconds(2);
        
        bubble.Show();
        bubble.AddText("           THE FAR REACHES");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(2));
        bubble.AddText("                          ");
        bubble.AddText("SECRET PRODUCTION FACILITY");
        bubble.AddText("   IN ORBIT AROUND CHO-148");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(8));
        activate_on_end.SetActive(true);
        bubble.Hide();
        // Turning off the parent disables this object too, which stops its coroutines. The next
        // line still runs because no further yield comes before it.
        gameObject.transform.parent.gameObject.SetActive(false);
        
        // Halves whatever volume engine_noise has at this moment; PlanetSceneOut later stops it
        // outright.
        engine_noise.volume /= 2;
    }

    private IEnumerator PlanetSceneOut() {
        engine_noise.Stop();
        // The intact facility is swapped for its two halves, which drift apart over 20 seconds:
        // the left by -0.1 on x, and the right by 0.2 on x with a slight spin.
        facility.SetActive(false);
        facility_left_half.SetActive(true);
        facility_right_half.SetActive(true);

        Hashtable left_ht = new Hashtable();
        left_ht.Add("amount", new Vector3(-0.1f, 0f, 0f));
        left_ht.Add("easetype", iTween.EaseType.linear);
        left_ht.Add("time", 20f);
        iTween.MoveBy(facility_left_half, left_ht);
        
        // The explosion sits at the midpoint between the two halves and uses the left half's
        // rotation.
        ExplosionFactory.GetExplosion(ExplosionFactory.ExplosionType.MASSIVE, Vector3.Lerp(facility_left_half.transform.position, facility_right_half.transform.position, 0.5f), facility_left_half.transform.rotation);
        
        Hashtable right_ht = new Hashtable();
        right_ht.Add("amount", new Vector3(0.2f, 0f, 0f));
        right_ht.Add("easetype", iTween.EaseType.linear);
        right_ht.Add("time", 20f);
        iTween.MoveBy(facility_right_half, right_ht);
        
        Hashtable right_rotate_ht = new Hashtable();
        right_rotate_ht.Add("amount", new Vector3(0, 0, 0.1f));
        right_rotate_ht.Add("easetype", iTween.EaseType.linear);
        right_rotate_ht.Add("time", 20f);
        iTween.RotateBy(facility_right_half, right_rotate_ht);
        
        foreach(GameObject d in debris) {
            d.SetActive(true);
            Hashtable move_ht = new Hashtable();
            // Each piece gets its own random drift of -0.5 to 0.5 on x and y, plus a random spin
            // of up to half a turn either way, all linear over 20 seconds.
            move_ht.Add("amount", new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f));
            move_ht.Add("easetype", iTween.EaseType.linear);
            move_ht.Add("time", 20f);
            iTween.MoveBy(d, move_ht);
            
            Hashtable rotate_ht = new Hashtable();
            rotate_ht.Add("amount", new Vector3(0, 0, Random.Range(-0.5f, 0.5f)));
            rotate_ht.Add("easetype", iTween.EaseType.linear);
            rotate_ht.Add("time", 20f);
            iTween.RotateBy(d, rotate_ht);
        }
        
        falling_ship.SetActive(true);
        Hashtable ship_move_ht = new Hashtable();
        ship_move_ht.Add("amount", new Vector3(0.3f, -1, 0f));
        // easeOutExpo front-loads the motion, so most of the (0.3, -1) fall, the growth and the
        // turn happen early in the 40 seconds.
        ship_move_ht.Add("easetype", iTween.EaseType.easeOutExpo);
        ship_move_ht.Add("time", 40f);
        iTween.MoveBy(falling_ship, ship_move_ht);
        
        Hashtable ship_scale_ht = new Hashtable();
        ship_scale_ht.Add("amount", new Vector3(0.1f, 0.1f, 0f));
        ship_scale_ht.Add("easetype", iTween.EaseType.easeOutExpo);
        ship_scale_ht.Add("time", 40f);
        iTween.ScaleBy(falling_ship, ship_scale_ht);
        
        Hashtable ship_rotate_ht = new Hashtable();
        ship_rotate_ht.Add("amount", new Vector3(0f, 0f, 0.15f));
        ship_rotate_ht.Add("easetype", iTween.EaseType.easeOutExpo);
        ship_rotate_ht.Add("time", 40f);
        iTween.RotateBy(falling_ship, ship_rotate_ht);
        
        TextBubble ship_bubble = falling_ship.GetComponent<TextBubble>();
        // The status lines are padded to the same 28-character width and appear one after another
        // through the shared 1-second wait helper.
        ship_bubble.AddText("ENGINE CORE CRACKED, OFFLINE");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("SHIELDS OFFLINE             ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("HULL EROSION CRITICAL       ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("HEAT CRITICAL               ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("PILOT CRITICAL              ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("ENGINE CORE RESUMING AT 3.1%");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("ALTITUDE CRITICAL           ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("APPROACH CRITICAL           ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("HULL BREACH                 ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("SECONDARY SYSTEMS OFFLINE   ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.AddText("DEPLOYING PILOT FOAM BRACE  ");
        yield return StartCoroutine(IntroController._WaitForSecondsOrMouseClick(1));
        ship_bubble.Hide();
        
        iTween.CameraFadeAdd(iTween.CameraTexture(Color.black));
        iTween.CameraFadeTo(1, 0.5f);
        // Waiting for the 0.5-second fade lets the screen reach black before the buttons are
        // cleared and the scene changes.
        yield return new WaitForSeconds(0.5f);
        
        MTSButton.Manager.RemoveAllButtons();
        Application.LoadLevel("tutorial");
    }
}
