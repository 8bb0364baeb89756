/// <summary>
/// Handlers for Kongregate's PurchasedEvent (the purchased item's identifier) and
/// UserSignedInEvent.
/// </summary>
public delegate void KongregatePurchaseEvent(object sender, string item);

public delegate void KongregateUserSignedInEvent(object sender);
