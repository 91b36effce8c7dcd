/*
 * Declares an invite dialog's labels, buttons and user reference; no methods.
 */
using UnityEngine;

public class NGUIScreen_RelayInvite : NGUIScreen_Base
{
    private FlippflyUser user;

    public UILabel header;

    public UILabel description;

    public GameObject cancelBtn;

    private GameObject continueBtn;
}
