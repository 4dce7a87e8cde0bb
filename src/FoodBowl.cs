/*
 * Runs the care interaction for a pet placed as furniture. Start walks up the hierarchy to the
 * task marker and pet, adds and registers a Task on the marker, looks up the pet's task by its
 * furniture id and plays a sad or happy animation. OnClick builds option buttons for the bottom
 * options menu. The feed and play-or-cuddle handlers act on the pet and hide the task icon when
 * nothing is left to do, and Update shows it again once an option becomes available.
 */
using UnityEngine;

public class FoodBowl : MonoBehaviour
{
    [SerializeField]
    private GameObject petObj;

    public GameObject PetObj {
        get { return this.petObj; }
        set { this.petObj = value; }
    }

    [SerializeField]
    private GameObject taskMarker;
    public GameObject TaskMarker {
        get { return this.taskMarker; }
        set { this.taskMarker = value; }
    }

    [SerializeField]
    private PetOption optionsPrefab;

    private OptionsHandler optionsHandler;
    private PetHandler petHandler;

    private TaskManager taskManager;
    private GameObject taskObject;
    private pellaNo.GameSystems.gtTask task;

    public delegate void PetOptionDelegate(pellaNo.GameSystems.gtTaskOption taskOption);

    private void Start()
    {
        optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject("bottom_options_canvas").GetComponent<OptionsHandler>();
        petHandler = GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler;
        taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

        // Start assumes a fixed hierarchy: the first child is the task icon and the parent is the
        // task marker. The marker's parent is the pet, and the pet's parent carries the gtMarker
        // whose sort order and layer this canvas copies.
        taskObject = transform.GetChild(0).gameObject;
        TaskMarker = transform.parent.gameObject;
        PetObj = TaskMarker.transform.parent.gameObject;

        GetComponent<Canvas>().sortingOrder = petObj.transform.parent.GetComponent<pellaNo.Objects.gtMarker>().sortOrder;
        GetComponent<Canvas>().sortingLayerName = petObj.transform.parent.GetComponent<pellaNo.Objects.gtMarker>().sortingLayer;

        // The marker is deactivated before the Task component is added and registered. It is
        // reactivated only when the pet has a furniture definition.
        taskMarker.gameObject.SetActive(false);

        taskMarker.gameObject.AddComponent<Task>();
        taskManager.RegisterTasks(pellaNo.GameSystems.gtLocation.CurrentLocation.Data, new pellaNo.GameSystems.gtTask[] { taskMarker.GetComponent<Task>() }, false);

        if (petObj.GetComponent<FurnitureItem>() && petObj.GetComponent<FurnitureItem>().FurnitureDef != null) {
            taskMarker.SetActive(true);
            task = taskManager.GetTaskById(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);

            if (task == null) {
                gtLogger.LogError("Pets", "No task found for pet(furniture) id: {0}", petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);
            } else {
                // The marker's Task takes the definition of the task found by the pet's furniture
                // id.
                taskMarker.GetComponent<Task>().Definition = task.Definition;

                taskManager.GetTaskSaveData(task);
                GameManager.Instance.GetGtComponent<TaskManager>().EndCategoryOnly(pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UniqueId, task.Definition.CategoryId);
                taskManager.AttachTaskEvents(task);

                if (!IsMarkerAvailable()) {
                    taskObject.SetActive(false);
                }

                if (petHandler.SadPets.Contains(task.Definition.TaskId)) {
                    petHandler.PlaySadAnim(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);
                } else {
                    petHandler.PlayHappyAnim(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);
                }
            }
        }
    }

    private void Update()
    {
        // Polled every frame, so the icon reappears as soon as an option becomes available, for
        // example when a cooldown ends.
        if (!taskObject.activeSelf && IsMarkerAvailable()) {
            taskObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        // Detaches the task events that Start attached.
        taskManager.AttachTaskEvents(task, false);
    }

    public void OnClick()
    {
        if (task == null) {
            gtLogger.LogError("Task for pet is null!");
            return;
        }

        string petId = petObj.GetComponent<FurnitureItem>().FurnitureDef.Id;

        System.Collections.Generic.List<GameObject> optionsList = new System.Collections.Generic.List<GameObject>();

        for (int i = 0; i < task.Definition.TaskOptions.Count; i++) {
            pellaNo.GameSystems.gtTaskOption option = task.Definition.TaskOptions[i];

            // An option is eligible when its variable requirements pass and its cooldown has
            // finished.
            bool fFullFillRequirements = option.PassVarReqs() && option.IsFinishedCooldown();

            // Reset option for testing purposes
            if (fFullFillRequirements && option.IsOptionComplete()) {

                var casted = (Task)task;

                casted.ResetClicks(option);
            }

            // An option is offered when it is eligible and not yet complete, or whenever its text
            // is feed. Index 0 gets FeedPressed and later indices get PlayOrCuddlePressed.
            if ((fFullFillRequirements && !option.IsOptionComplete()) || option.Text == "feed") {
                PetOptionDelegate optionDelegate = FeedPressed;

                if (i > 0) {
                    optionDelegate = PlayOrCuddlePressed;
                }

                // Setting i to 2 also moves the loop on, so the next pass reads index 3; the
                // option and delegate already chosen are kept. With three offered options, a sad
                // pet shows only index 0 with FeedPressed, while a happy pet skips index 0 and
                // shows indices 1 and 2.
                if (petHandler.SadPets.Contains(petId)) {
                    i = 2;      // Force default option
                }
                else if (i == 0) {
                    continue;   // Skip progressed option when pet not sad
                }

                GameObject optionObj = Instantiate<PetOption>(optionsPrefab).gameObject;
                PetOption petOption = optionObj.GetComponent<PetOption>();

                // Each button receives the TaskUIObject on this object, the option, the chosen
                // handler and ProgressTask.
                petOption.Setup(GetComponent<TaskUIObject>(), option, optionDelegate, ProgressTask);

                optionsList.Add(optionObj);
            }
        }

        // When no option is offered, the menu is not opened.
        if (optionsList.Count > 0) {
            optionsHandler.OpenOptions(optionsList); // Opens the bottom menu with the option objects in it
        }
    }

    private void ProgressTask(pellaNo.GameSystems.gtTaskOption taskOption)
    {
        Task castTask = (Task)task;
        castTask.Progress(taskOption);
    }

    private void FeedPressed(pellaNo.GameSystems.gtTaskOption taskOption)
    {
        optionsHandler.CloseOptions();

        // Feeding goes through the pet handler by furniture id rather than through the task.
        petHandler.FeedPet(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);

        if (!IsMarkerAvailable()) {
            taskObject.SetActive(false);
        }
    }

    private void PlayOrCuddlePressed(pellaNo.GameSystems.gtTaskOption taskOption)
    {
        optionsHandler.CloseOptions();

        Task t = (Task)task;
        t.DoProgressed(taskOption);

        if (!IsMarkerAvailable()) {
            taskObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stops at the first available option, so the count only ever reaches 0 or 1. A feed option
    /// also counts while the task id is in SadPets, even if its requirements or cooldown fail.
    /// </summary>
    private bool IsMarkerAvailable()
    {
        int availableOptions = 0;

        for (int i = 0; i < task.Definition.TaskOptions.Count; i++) {
            pellaNo.GameSystems.gtTaskOption option = task.Definition.TaskOptions[i];

            if ((option.PassVarReqs() && option.IsFinishedCooldown()) || (option.Text == "feed" && petHandler.SadPets.Contains(task.Definition.TaskId))) {
                ++availableOptions;
                break;
            }
        }

        return availableOptions > 0 ? true : false;
    }
}
