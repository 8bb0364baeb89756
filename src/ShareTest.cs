/*
 * Every frame, rewrites the TextMesh on this GameObject with the investor count for careerEarnings
 * and the investors that the current session's earnings added.
 */
using UnityEngine;
using AltaNix;

public class ShareTest : MonoBehaviour
{
	public double		careerEarnings;
	public double		sessionEarnings;
	public double		spentEarnings;

	void Start () {}
	

	void Update ()
	{
		TextMesh	mesh	=	GetComponent<TextMesh>();

		string		send	=	"Career shares: ";
		send				+=	CapUtility.NumberToNamedString(CapUtility.InvestorsForAmount(careerEarnings));

		// The gain is the investor count for all career earnings minus the count for career
		// earnings without this session's earnings.
		double		gain	=	CapUtility.InvestorsForAmount(careerEarnings)
							-	CapUtility.InvestorsForAmount(careerEarnings - sessionEarnings);

		send				+=	"\nGained on reset shares: ";
		send				+=	CapUtility.NumberToNamedString(gain);

		mesh.text			=	send;
	}
}
