/*
 * Models one purchasable business: how many units are owned, its base stats, its icon, its
 * achievements and a fill bar that turns elapsed time into income. InitializeData loads stats and
 * the icon from Resources once. InitializeAchievements then builds the achievement list and
 * applies any already earned, so it needs dataIndex and the icon set first. UpdateEnterprise
 * advances the fill with a time step, pays whole fills either at once or into an accrual buffer,
 * and sends throttled statistics. Buy and Deserialize change quantity, reapply achievements and
 * flag a statistics submission.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class CapEnterprise : MonoBehaviour
{
  /// <summary>
  /// Upper bound on quantity, enforced by SetQuantity and Buy.
  /// </summary>
  private const int MaxEnterprises = 6000;
  /// <summary>
  /// Minimum seconds between statistic submissions; lastStatSubmissionTime starts at minus this so
  /// the first submission is not held back.
  /// </summary>
  private const float statSubmissionInterval = 600;
  public bool showDebug = false;
  public bool hideOutput = false;
  public ObscuredDouble startingMoneyPerFill = 1;
  public ObscuredDouble startingFillRate = 5;
  public ObscuredDouble startingCost = 2;
  public ObscuredDouble costMultiplier = 1.5f;
  public bool autofill = false;

  public List<Achievement> achievements { get; private set; }
  public ObscuredInt quantity { get; private set; }

  public double upgradeMultiplier { get; private set; }
  public double achievementProfitMultiplier { get; private set; }
  public double achievementSpeedMultiplier { get; private set; }

  /// <summary>
  /// Only autofill earns passive income; e.g. moneyPerFill 10 and fillRate 5 give 2 per second.
  /// </summary>
  public double moneyPerSecond { get { return (autofill ? moneyPerFill / fillRate : 0); } }
  /// <summary>
  /// Seconds per full fill; speed achievements shrink achievementSpeedMultiplier, so lower means
  /// faster, e.g. 5 * 0.5 = 2.5 s.
  /// </summary>
  public double fillRate { get { return (startingFillRate * achievementSpeedMultiplier); } }
  public double moneyPerFill
  {
    get
    {
      // Product of quantity and every local and global multiplier, so zero quantity yields zero
      // per fill.
      return 1 *
        (int)quantity *
       startingMoneyPerFill *
        upgradeMultiplier *
        achievementProfitMultiplier *
        (double)CapGameManager.allBusinessGlobalMultiplier *
        (double)CapGameManager.upgradeGlobalMultiplier *
        Store.storePurchaseGlobalMultiplier *
        CapGameManager.totalInvestorBonus;
    }
  }
  public double fillAmount { get; private set; }
  private bool hasInitialized = false;
  private bool hasLoadedAchievements = false;
  /// <summary>
  /// True when a fill takes 0.2 seconds or less.
  /// </summary>
  public bool isFillRateSolid { get { return fillRate <= 0.2f; } }
  public bool isFilling { get; private set; }
  public bool isTurboFilling { get; private set; }
  /// <summary>
  /// Fraction of base cost actually charged; only SetCostModifier lowers it.
  /// </summary>
  double costModifierPercentage = 1;
  /// <summary>
  /// One-based number used in resource paths; achievement containers are indexed with dataIndex -
  /// 1.
  /// </summary>
  int dataIndex = 1;
  public Material iconMaterial { get; private set; }
  public Texture iconTexture { get { return iconMaterial.mainTexture; } }
  public double cost
  {
    get
    {
      // Next unit costs startingCost * modifier * costMultiplier^quantity, rounded to cents; e.g.
      // 2 * 1 * 1.5^2 = 4.5.
      if ((int)quantity == 0)
      {
        return Math.Round((double)startingCost * costModifierPercentage, 2);
      }
      else
      {
        double cost = (double)startingCost * costModifierPercentage * Math.Pow((double)costMultiplier, (int)quantity);
        return Math.Round(cost, 2);
      }
    }
  }
  public int lastAchievementEarned { get; private set; }
  /// <summary>
  /// Linear search of the manager's list; -1 when this instance is not in it.
  /// </summary>
  public int index
  {
    get
    {
      for (int i = 0; i < CapGameManager.instance.enterpriseCount; i++)
      {
        if (CapGameManager.instance.enterprises[i] == this)
        {
          return i;
        }
      }

      return -1;
    }
  }

  private void Start()
  {
  }

  private void ResetBaseData()
  {
    // -1 makes ApplyEarnedAchievements start scanning at the first achievement.
    lastAchievementEarned = -1;

    // Set here so InitializeData loads data once; Reset also passes through here, keeping it true.
    hasInitialized = true;
    SetQuantity(0);
    upgradeMultiplier = 1;
    achievementProfitMultiplier = 1;
    achievementSpeedMultiplier = 1;
    fillAmount = 0;
    isFilling = false;
    isTurboFilling = false;
  }

  /// <summary>
  /// Clears progress and autofill but keeps loaded stats, the cost modifier and the achievement
  /// objects.
  /// </summary>
  public void Reset()
  {
    ResetBaseData();
    autofill = false;
  }

  public void InitializeData(int enterpriseDataIndex)
  {
    if (!hasInitialized)
    {
      ResetBaseData();
      dataIndex = enterpriseDataIndex;
      LoadTextData(enterpriseDataIndex);
      LoadGraphics(enterpriseDataIndex);
    }
  }

  public void InitializeAchievements()
  {
    if (!hasLoadedAchievements)
    {
      hasLoadedAchievements = true;
      LoadAchievements();
      ApplyEarnedAchievements();
    }
  }

  public void SetQuantity(int i)
  {
    quantity = i;
    // Clamps at MaxEnterprises; negative values are not clamped.
    if ((int)quantity >= MaxEnterprises)
    {
      quantity = MaxEnterprises;
    }
  }

  public void IncreaseUpgradeMultiplier(double multiplier)
  {
    upgradeMultiplier *= multiplier;
  }

  public void IncreaseAchievementMultiplier(int multiplier)
  {
    achievementProfitMultiplier *= multiplier;
  }

  public void SetCostModifier(double modifier)
  {
    // Modifier is a percentage discount, e.g. 20 gives 0.8; only a deeper discount replaces the
    // current one, so discounts do not stack.
    double percentageModifier = (100 - modifier) / 100;
    if (percentageModifier < costModifierPercentage)
    {
      costModifierPercentage = percentageModifier;
    }
  }

  private void LoadAchievements()
  {
    if (showDebug)
    {
      Debug.Log("INSTANTIATE: load achievements");
    }

    achievements = new List<Achievement>();
    TextAsset data = Resources.Load("Enterprises/Achievements" + dataIndex) as TextAsset;
    if (data == null)
    {
      // The list stays empty, which sends ApplyEarnedAchievements down its quantity-based
      // fallback.
      Debug.Log("No achievements found for enterprise '" + dataIndex + "' - " + this.name);
      return;
    }

    string[] dataStringArray = data.text.Split('\n');
    for (int i = 0; i < dataStringArray.Length; i++)
    {
      if (i == 0) continue;

      dataStringArray[i] = CapUtility.CleanDataLine(dataStringArray[i]);
      if (dataStringArray[i] == string.Empty) continue;

      GameObject item = Instantiate(CapGameManager.instance.achievementTemplate);
      Achievement achievement = item.GetComponent<Achievement>();
      achievement.Load(dataStringArray[i], dataIndex - 1);
      achievement.transform.parent = CapGameManager.instance.achievementsContainers[dataIndex - 1].transform;
      achievements.Add(achievement);
      if (showDebug)
      {
        Debug.Log("Achievement added: " + achievement.ToString());
      }
    }
  }

  private void LoadTextData(int enterpriseDataIndex)
  {
    string path = "Enterprises/Enterprise" + enterpriseDataIndex;
    if (showDebug)
    {
      Debug.Log("RESOURCES.LOAD: LoadTextData");
    }

    TextAsset data = Resources.Load(path) as TextAsset;
    if (!data)
    {
      Debug.LogError("Enterprise Load: data index not found: " + path);
      return;
    }
    string dataString = data.text;

    try
    {
      string[] dataStringArray = dataString.Split('\n');
      // Exactly five lines are required: name, money per fill, fill rate, cost, cost multiplier;
      // the value is each line's second space-separated token. A trailing newline yields six
      // elements and is rejected.
      if (dataStringArray.Length != 5)
      {
        Debug.LogError("CapEnterprise - dataString invalid length for " + this.name);
        return;
      }

      string[] dataLine = dataStringArray[0].Split(' ');
      // The GameObject name becomes every token after the first, joined by single spaces.
      name = string.Empty;

      for (int i = 1; i < dataLine.Length; i++)
      {
        name += dataLine[i];
        if (i < dataLine.Length - 1)
        {
          name += " ";
        }
      }

      dataLine = dataStringArray[1].Split(' ');
      // Invariant culture makes "1.5" parse the same on any device locale.
      startingMoneyPerFill = Convert.ToDouble(dataLine[1], CultureInfo.InvariantCulture);

      dataLine = dataStringArray[2].Split(' ');
      startingFillRate = Convert.ToDouble(dataLine[1], CultureInfo.InvariantCulture);

      // cost
      dataLine = dataStringArray[3].Split(' ');
      startingCost = Convert.ToDouble(dataLine[1], CultureInfo.InvariantCulture);
      Debug.Log(this.name + " " + startingCost);

      dataLine = dataStringArray[4].Split(' ');
      costMultiplier = (float)Convert.ToDouble(dataLine[1], CultureInfo.InvariantCulture);
    }
    catch (Exception e)
    {
      // Values assigned from lines before the failing one stay in place.
      Debug.LogError("Invalid dataString format for Enterprise::Load() " + this.name + " - E: " + e.Message);
      return;
    }
  }

  private void LoadGraphics(int enterpriseDataIndex)
  {
    if (showDebug)
    {
      Debug.Log("RESOURCES.LOAD: LoadGrpahics()");
    }
    iconMaterial = Resources.Load("Enterprises/EnterpriseMaterial" + (enterpriseDataIndex)) as Material;
  }

  private void ApplyEarnedAchievements()
  {
    // With no achievement data, speed halves at 25, at 50 and at each full 100 units, recomputed
    // from scratch; e.g. quantity 230 gives 1/2/2/2/2 = 1/16. The overlay shows only when the
    // multiplier dropped.
    if (achievements.Count == 0)
    {
      float multiplier = 1;
      if ((int)quantity >= 25)
      {
        multiplier /= 2;
      }
      if ((int)quantity >= 50)
      {
        multiplier /= 2;
      }

      int achievementUnthemedCount = ((int)quantity) / 100;
      for (int i = 0; i < achievementUnthemedCount; i++)
      {
        multiplier /= 2;
      }
      double oldMultiplier = achievementSpeedMultiplier;
      achievementSpeedMultiplier = multiplier;
      if (oldMultiplier > achievementSpeedMultiplier)
      {
        ViewManager.ShowAchievementOverlay(base.name, "Speed of " + this.name + " profits doubled!", iconTexture);
      }
      return;
    }

    // Resumes after the last earned achievement and stops at the first whose cost exceeds
    // quantity, so later cheaper entries wait until earlier ones are met.
    for (int i = lastAchievementEarned + 1; i < achievements.Count; i++)
    {
      if (achievements[i].cost > quantity)
      {
        return;
      }
      achievements[i].checkMark.SetActive(true);
      achievements[i].SetEarned();
      switch (achievements[i].type)
      {
        case Achievement.Type.Speed:
          {
            // Dividing shortens fill time, since fillRate multiplies by this value.
            achievementSpeedMultiplier /= achievements[i].modifier;
            break;
          }
        case Achievement.Type.ProfitMultiplier:
          {
            IncreaseAchievementMultiplier(achievements[i].modifier);
            ViewManager.ShowAchievementOverlay(base.name, "Profits X " + achievements[i].modifier + "!", iconTexture);
            break;
          }
        case Achievement.Type.OtherEnterpriseProfitMultiplier:
          {
            // targetEnterprise indexes the manager's enterprise list, changing another business's
            // profit multiplier.
            CapGameManager.instance.enterprises[achievements[i].targetEnterprise].achievementProfitMultiplier *= achievements[i].modifier;
            break;
          }
      }
      ViewManager.ShowAchievementOverlay(achievements[i].name, "\n" + achievements[i].description, iconTexture);
      lastAchievementEarned = i;
    }
  }

  public void Buy(bool deductMoney = true)
  {
    // At the cap nothing happens and no money is spent.
    if ((int)quantity >= MaxEnterprises)
    {
      return;
    }

    // deductMoney false grants the unit free; otherwise the unit is added only if SpendMoney
    // succeeds.
    if (!deductMoney || CapGameManager.SpendMoney(cost))
    {
      SetQuantity((int)quantity + 1);
      ApplyEarnedAchievements();
      ScheduleStatSubmission();
      CapGameManager.ScheduleSave();
    }
  }

  public void DoTurboFill()
  {
    isTurboFilling = true;
  }

  public void DoFill()
  {
    isFilling = true;
  }

  public void UpdateEnterprise(float timeDelta)
  {
    UpdateFillBar(timeDelta);

    // Sends at most once per interval, and only after Buy or Deserialize set the flag.
    if (isStatSubmissionNeeded && Time.time > lastStatSubmissionTime + statSubmissionInterval)
    {
      isStatSubmissionNeeded = false;
      lastStatSubmissionTime = Time.time;
      SubmitStatistics();
    }
  }

  public long fillCount { get; private set; }
  double amountAccrued = 0;

  /// <summary>
  /// Hands back income buffered while delayIncomeAccrual was set and zeroes the buffer so it is
  /// paid once.
  /// </summary>
  public double GetAndClearAccruedAmount()
  {
    double total = amountAccrued;
    amountAccrued = 0;
    return total;
  }

  private void UpdateFillBar(float timeDelta) {
    if (this.isFilling || this.autofill) {
      // Adds timeDelta / fillRate of a fill; turbo doubles just this one step and is then cleared.
      double newFillAmount = (timeDelta / this.fillRate);
      if (this.isTurboFilling) {
        newFillAmount *= 2;
        this.isTurboFilling = false;
      }
      this.fillAmount += newFillAmount;
      if (this.fillAmount < 0) {
        this.fillAmount = 0;
      }
    }

    // Whole fills pay out; e.g. 2.3 under autofill pays 2 fills and keeps 0.3, while a manual fill
    // stops after its first payout and drops the remainder.
    float fillCountWhole = Mathf.Floor((float)this.fillAmount);
    if (fillCountWhole > 0) {
      fillCount += ((long)fillCountWhole);
      double gainAmount = (fillCountWhole * this.moneyPerFill);
      if (CapGameManager.instance.delayIncomeAccrual) {
        amountAccrued += gainAmount;
      }
      else {
        CapGameManager.AddMoney(gainAmount);
      }
      this.fillAmount -= fillCountWhole;
      if (!this.autofill) {
        this.fillAmount = 0;
        this.isFilling = false;
        this.isTurboFilling = false;
      }
    }
  }

  public string Serialize()
  {
    // Saves as "quantity:fillAmount" in the current culture's number format, which Deserialize
    // parses back the same way.
    return string.Empty + quantity + ":" + fillAmount;
  }

  public void Deserialize(string saveString)
  {
    string[] saveStringArray = saveString.Split(':');
    SetQuantity(Convert.ToInt32(saveStringArray[0]));
    fillAmount = Convert.ToDouble(saveStringArray[1]);
    // Reapplying awards achievements reached by the restored quantity; ones already earned are
    // skipped via lastAchievementEarned.
    ApplyEarnedAchievements();
    ScheduleStatSubmission();
  }

  float lastStatSubmissionTime = -statSubmissionInterval;
  bool isStatSubmissionNeeded = false;

  private void ScheduleStatSubmission()
  {
    isStatSubmissionNeeded = true;
  }

  private void SubmitStatistics()
  {
    // Nothing is sent while none are owned; only data indices 1, 2 and 10 report.
    if ((int)quantity == 0)
    {
      return;
    }

    if (dataIndex == 1)
    {
      Kongregate.SubmitStatistic(CapGameManager.instance.firstEnterpriseStatName, (int)quantity);
    }
    else if (dataIndex == 2)
    {
      Kongregate.SubmitStatistic("EliminateFirstCompetitor", 1);
    }
    else if (dataIndex == 10)
    {
      Kongregate.SubmitStatistic(CapGameManager.instance.lastEnterpriseStatName, (int)quantity);
    }
  }

  /// <summary>
  /// Sums the next amount unit prices without rounding; e.g. quantity 2, amount 2, startingCost 2,
  /// multiplier 1.5: 4.5 + 6.75 = 11.25.
  /// </summary>
  public double GetCostForAmount(int amount)
  {
    if (amount == 0)
    {
      return 0;
    }

    double totalCost = 0;
    for (int i = 0; i < amount; i++)
    {
      totalCost += (double)startingCost * costModifierPercentage * Math.Pow((double)costMultiplier, (int)quantity + i);
    }

    return totalCost;
  }
}
