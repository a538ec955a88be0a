/*
 * Stand-in for the parts of Windows' comctl32 and user32 that Sollaza.Controls calls, so that the library runs
 * under Mono, where neither exists: TaskDialogIndirect, SendMessage, LoadCursor and SetCursor.
 * Sollaza.Controls.dll.config maps comctl32.dll and user32.dll to the library built from this file.
 *
 * It draws no window. TaskDialogIndirect prints the dialog that it is given to standard output, sends the
 * notifications of a task dialog in Windows' order, takes the user's clicks from the environment variable
 * SOLLAZA_TASKDIALOG_INPUT (words separated by spaces, taken in order: button=ID, radio=ID, verification,
 * hyperlink=HREF, expando, help), presses the default button when nothing has ended the dialog, and returns the
 * button, the radio button and the verification state. SendMessage acts on the TDM_ messages of a running dialog.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int32_t HRESULT;
typedef HRESULT (*PFTASKDIALOGCALLBACK)(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam, intptr_t lpRefData);

#pragma pack(push, 1)
typedef struct {
    int32_t nButtonID;
    const WCHAR *pszButtonText;
} TASKDIALOG_BUTTON;

typedef struct {
    uint32_t cbSize;
    void *hwndParent;
    void *hInstance;
    int32_t dwFlags;
    int32_t dwCommonButtons;
    const WCHAR *pszWindowTitle;
    const WCHAR *pszMainIcon;
    const WCHAR *pszMainInstruction;
    const WCHAR *pszContent;
    uint32_t cButtons;
    const TASKDIALOG_BUTTON *pButtons;
    int32_t nDefaultButton;
    uint32_t cRadioButtons;
    const TASKDIALOG_BUTTON *pRadioButtons;
    int32_t nDefaultRadioButton;
    const WCHAR *pszVerificationText;
    const WCHAR *pszExpandedInformation;
    const WCHAR *pszExpandedControlText;
    const WCHAR *pszCollapsedControlText;
    const WCHAR *pszFooterIcon;
    const WCHAR *pszFooter;
    PFTASKDIALOGCALLBACK pfCallback;
    intptr_t lpCallbackData;
    uint32_t cxWidth;
} TASKDIALOGCONFIG;
#pragma pack(pop)

enum {
    TDF_ENABLE_HYPERLINKS = 0x0001, TDF_USE_HICON_MAIN = 0x0002, TDF_USE_HICON_FOOTER = 0x0004,
    TDF_EXPANDED_BY_DEFAULT = 0x0080, TDF_VERIFICATION_FLAG_CHECKED = 0x0100, TDF_CALLBACK_TIMER = 0x0800,
    TDF_NO_DEFAULT_RADIO_BUTTON = 0x4000
};
enum {
    TDN_CREATED = 0, TDN_NAVIGATED = 1, TDN_BUTTON_CLICKED = 2, TDN_HYPERLINK_CLICKED = 3, TDN_TIMER = 4,
    TDN_DESTROYED = 5, TDN_RADIO_BUTTON_CLICKED = 6, TDN_DIALOG_CONSTRUCTED = 7, TDN_VERIFICATION_CLICKED = 8,
    TDN_HELP = 9, TDN_EXPANDO_BUTTON_CLICKED = 10
};
enum {
    TDM_NAVIGATE_PAGE = 0x400 + 101, TDM_CLICK_BUTTON, TDM_SET_MARQUEE_PROGRESS_BAR, TDM_SET_PROGRESS_BAR_STATE,
    TDM_SET_PROGRESS_BAR_RANGE, TDM_SET_PROGRESS_BAR_POS, TDM_SET_PROGRESS_BAR_MARQUEE, TDM_SET_ELEMENT_TEXT,
    TDM_CLICK_RADIO_BUTTON = 0x400 + 110, TDM_ENABLE_BUTTON, TDM_ENABLE_RADIO_BUTTON, TDM_CLICK_VERIFICATION,
    TDM_UPDATE_ELEMENT_TEXT, TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE, TDM_UPDATE_ICON
};
#define S_OK 0
#define S_FALSE 1
#define TIMER_PERIOD_MS 200
#define TIMER_LIMIT_MS 10000

/* What a running dialog keeps of its page; its address is the dialog's window handle. */
typedef struct {
    PFTASKDIALOGCALLBACK callback;
    intptr_t callbackData;
    int32_t flags, defaultButton, button, radioButton, verificationChecked, expanded, ended;
    int progressMinimum, progressMaximum, progressPosition;
} Dialog;

static void say(const char *format, ...)
{
    va_list arguments;
    va_start(arguments, format);
    vprintf(format, arguments);
    va_end(arguments);
    fflush(stdout);
}

/* Returns the UTF-8 form of a UTF-16 string, to be freed by the caller. */
static char *utf8(const WCHAR *text)
{
    size_t length = 0, n = 0;
    while (text[length]) length++;
    char *result = malloc(length * 3 + 1);
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) result[n++] = (char)c;
        else if (c < 0x800) { result[n++] = (char)(0xC0 | c >> 6); result[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { result[n++] = (char)(0xE0 | c >> 12); result[n++] = (char)(0x80 | (c >> 6 & 0x3F)); result[n++] = (char)(0x80 | (c & 0x3F)); }
        else { result[n++] = (char)(0xF0 | c >> 18); result[n++] = (char)(0x80 | (c >> 12 & 0x3F)); result[n++] = (char)(0x80 | (c >> 6 & 0x3F)); result[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    result[n] = 0;
    return result;
}

/* Returns the UTF-16 form of a UTF-8 string, to be freed by the caller. */
static WCHAR *utf16(const char *text)
{
    size_t length = strlen(text), n = 0;
    WCHAR *result = malloc((length + 1) * sizeof(WCHAR));
    for (size_t i = 0; i < length; ) {
        unsigned char b = (unsigned char)text[i++];
        int more = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
        uint32_t c = more ? b & (0x3F >> more) : b;
        for (; more > 0 && i < length; more--) c = c << 6 | ((unsigned char)text[i++] & 0x3F);
        if (c >= 0x10000) { result[n++] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10)); c = 0xDC00 + (c & 0x3FF); }
        result[n++] = (WCHAR)c;
    }
    result[n] = 0;
    return result;
}

static void say_text(const char *label, const WCHAR *text)
{
    if (text) {
        char *s = utf8(text);
        say("  %s: %s\n", label, s);
        free(s);
    }
}

static void say_icon(const char *label, const WCHAR *icon, int isHandle)
{
    uintptr_t value = (uintptr_t)icon;
    static const char *common[] = { "shield", "information", "error", "warning" };
    if (!value) return;
    if (isHandle) say("  %s icon: icon handle %#lx\n", label, (unsigned long)value);
    else if (value >= 0xFFFC && value <= 0xFFFF) say("  %s icon: %s\n", label, common[value - 0xFFFC]);
    else say("  %s icon: resource %lu\n", label, (unsigned long)value);
}

static void say_buttons(const char *label, const TASKDIALOG_BUTTON *buttons, uint32_t count)
{
    for (uint32_t i = 0; i < count; i++) {
        char *s = utf8(buttons[i].pszButtonText);
        say("  %s %d: %s\n", label, buttons[i].nButtonID, s);
        free(s);
    }
}

/* Prints a page and takes what the dialog keeps of it. */
static void take_page(Dialog *dialog, const TASKDIALOGCONFIG *config)
{
    static const char *commonNames[] = { "OK", "Yes", "No", "Cancel", "Retry", "Close" };
    static const int commonIDs[] = { 1, 6, 7, 2, 4, 8 };
    int firstCommonButton = 0;

    say_text("Window title", config->pszWindowTitle);
    say_icon("Main", config->pszMainIcon, config->dwFlags & TDF_USE_HICON_MAIN);
    say_text("Main instruction", config->pszMainInstruction);
    say_text("Content", config->pszContent);
    say_text("Expanded information", config->pszExpandedInformation);
    say_text("Expanded control text", config->pszExpandedControlText);
    say_text("Collapsed control text", config->pszCollapsedControlText);
    say_text("Verification", config->pszVerificationText);
    say_text("Footer", config->pszFooter);
    say_icon("Footer", config->pszFooterIcon, config->dwFlags & TDF_USE_HICON_FOOTER);
    say_buttons("Button", config->pButtons, config->cButtons);
    for (int i = 0; i < 6; i++) {
        if (config->dwCommonButtons & (1 << i)) {
            say("  Button %d: %s\n", commonIDs[i], commonNames[i]);
            if (!firstCommonButton) firstCommonButton = commonIDs[i];
        }
    }
    say_buttons("Radio button", config->pRadioButtons, config->cRadioButtons);

    dialog->callback = config->pfCallback;
    dialog->callbackData = config->lpCallbackData;
    dialog->flags = config->dwFlags;
    /* Windows makes the first button the default one, and shows an OK button where the page has none. */
    dialog->defaultButton = config->nDefaultButton ? config->nDefaultButton
        : config->cButtons ? config->pButtons[0].nButtonID : firstCommonButton ? firstCommonButton : 1;
    dialog->radioButton = (config->dwFlags & TDF_NO_DEFAULT_RADIO_BUTTON) ? 0
        : config->nDefaultRadioButton ? config->nDefaultRadioButton : config->cRadioButtons ? config->pRadioButtons[0].nButtonID : 0;
    dialog->verificationChecked = (config->dwFlags & TDF_VERIFICATION_FLAG_CHECKED) != 0;
    dialog->expanded = (config->dwFlags & TDF_EXPANDED_BY_DEFAULT) != 0;
}

static HRESULT notify(Dialog *dialog, uint32_t notification, intptr_t wParam, intptr_t lParam)
{
    return dialog->callback ? dialog->callback(dialog, notification, wParam, lParam, dialog->callbackData) : S_OK;
}

static void click_button(Dialog *dialog, int buttonID)
{
    say("Button %d clicked\n", buttonID);
    if (notify(dialog, TDN_BUTTON_CLICKED, buttonID, 0) == S_FALSE) {
        say("  the dialog stays open\n");
    } else if (!dialog->ended) {
        dialog->ended = 1;
        dialog->button = buttonID;
    }
}

static void click_radio_button(Dialog *dialog, int radioButtonID)
{
    say("Radio button %d clicked\n", radioButtonID);
    dialog->radioButton = radioButtonID;
    notify(dialog, TDN_RADIO_BUTTON_CLICKED, radioButtonID, 0);
}

static void click_verification(Dialog *dialog, int checked)
{
    say("Verification %s\n", checked ? "checked" : "unchecked");
    dialog->verificationChecked = checked;
    notify(dialog, TDN_VERIFICATION_CLICKED, checked, 0);
}

static void take_user_click(Dialog *dialog, const char *click)
{
    if (strncmp(click, "button=", 7) == 0) {
        click_button(dialog, atoi(click + 7));
    } else if (strncmp(click, "radio=", 6) == 0) {
        click_radio_button(dialog, atoi(click + 6));
    } else if (strcmp(click, "verification") == 0) {
        click_verification(dialog, !dialog->verificationChecked);
    } else if (strncmp(click, "hyperlink=", 10) == 0) {
        if (!(dialog->flags & TDF_ENABLE_HYPERLINKS)) {
            say("Hyperlink %s not clicked: hyperlinks are not enabled\n", click + 10);
            return;
        }
        say("Hyperlink %s clicked\n", click + 10);
        WCHAR *href = utf16(click + 10);
        notify(dialog, TDN_HYPERLINK_CLICKED, 0, (intptr_t)href);
        free(href);
    } else if (strcmp(click, "expando") == 0) {
        dialog->expanded = !dialog->expanded;
        say("Expando button clicked: %s\n", dialog->expanded ? "expanded" : "collapsed");
        notify(dialog, TDN_EXPANDO_BUTTON_CLICKED, dialog->expanded, 0);
    } else if (strcmp(click, "help") == 0) {
        say("Help pressed\n");
        notify(dialog, TDN_HELP, 0, 0);
    } else {
        say("Unknown input: %s\n", click);
    }
}

static long milliseconds_since(const struct timespec *start)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - start->tv_sec) * 1000 + (now.tv_nsec - start->tv_nsec) / 1000000;
}

HRESULT TaskDialogIndirect(const TASKDIALOGCONFIG *config, int *pnButton, int *pnRadioButton, int *pfVerificationFlagChecked)
{
    Dialog dialog;
    memset(&dialog, 0, sizeof dialog);
    dialog.progressMaximum = 100;
    say("Task dialog\n");
    take_page(&dialog, config);
    notify(&dialog, TDN_DIALOG_CONSTRUCTED, 0, 0);
    notify(&dialog, TDN_CREATED, 0, 0);

    const char *input = getenv("SOLLAZA_TASKDIALOG_INPUT");
    char *clicks = strdup(input ? input : ""), *rest = NULL;
    for (char *click = strtok_r(clicks, " ", &rest); click && !dialog.ended; click = strtok_r(NULL, " ", &rest))
        take_user_click(&dialog, click);
    free(clicks);

    struct timespec created;
    clock_gettime(CLOCK_MONOTONIC, &created);
    while (!dialog.ended && (dialog.flags & TDF_CALLBACK_TIMER) && milliseconds_since(&created) < TIMER_LIMIT_MS) {
        usleep(TIMER_PERIOD_MS * 1000);
        notify(&dialog, TDN_TIMER, milliseconds_since(&created), 0);
    }
    if (!dialog.ended) {
        say("No more input: the default button is pressed\n");
        click_button(&dialog, dialog.defaultButton);
        dialog.ended = 1;
        if (!dialog.button) dialog.button = dialog.defaultButton;
    }
    notify(&dialog, TDN_DESTROYED, 0, 0);
    say("Task dialog closed: button %d, radio button %d, verification %s\n", dialog.button, dialog.radioButton,
        dialog.verificationChecked ? "checked" : "unchecked");
    if (pnButton) *pnButton = dialog.button;
    if (pnRadioButton) *pnRadioButton = dialog.radioButton;
    if (pfVerificationFlagChecked) *pfVerificationFlagChecked = dialog.verificationChecked;
    return S_OK;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    static const char *elements[] = { "Content", "Expanded information", "Footer", "Main instruction" };
    static const char *progressStates[] = { "", "normal", "error", "paused" };
    Dialog *dialog = hwnd;
    intptr_t previous;
    switch (msg) {
    case TDM_NAVIGATE_PAGE:
        say("Task dialog navigated to a new page\n");
        take_page(dialog, (const TASKDIALOGCONFIG *)lParam);
        notify(dialog, TDN_NAVIGATED, 0, 0);
        return 0;
    case TDM_CLICK_BUTTON:
        click_button(dialog, (int)wParam);
        return 0;
    case TDM_CLICK_RADIO_BUTTON:
        click_radio_button(dialog, (int)wParam);
        return 0;
    case TDM_CLICK_VERIFICATION:
        click_verification(dialog, wParam != 0);
        return 0;
    case TDM_SET_MARQUEE_PROGRESS_BAR:
        say("Progress bar: %s\n", wParam ? "marquee" : "standard");
        return 1;
    case TDM_SET_PROGRESS_BAR_STATE:
        say("Progress bar state: %s\n", wParam >= 1 && wParam <= 3 ? progressStates[wParam] : "unknown");
        return 1;
    case TDM_SET_PROGRESS_BAR_RANGE:
        previous = (dialog->progressMaximum & 0xFFFF) << 16 | (dialog->progressMinimum & 0xFFFF);
        dialog->progressMinimum = (int16_t)(lParam & 0xFFFF);
        dialog->progressMaximum = (int16_t)(lParam >> 16 & 0xFFFF);
        say("Progress bar range: %d to %d\n", dialog->progressMinimum, dialog->progressMaximum);
        return previous;
    case TDM_SET_PROGRESS_BAR_POS:
        previous = dialog->progressPosition;
        dialog->progressPosition = (int)wParam;
        say("Progress bar position: %d of %d to %d\n", dialog->progressPosition, dialog->progressMinimum, dialog->progressMaximum);
        return previous;
    case TDM_SET_PROGRESS_BAR_MARQUEE:
        if (wParam) say("Progress bar marquee started, every %ld ms\n", (long)lParam);
        else say("Progress bar marquee stopped\n");
        return 1;
    case TDM_SET_ELEMENT_TEXT:
    case TDM_UPDATE_ELEMENT_TEXT:
        say("Element text changed\n");
        say_text(wParam >= 0 && wParam <= 3 ? elements[wParam] : "Unknown element", (const WCHAR *)lParam);
        return 1;
    case TDM_ENABLE_BUTTON:
    case TDM_ENABLE_RADIO_BUTTON:
        say("%s %ld %s\n", msg == TDM_ENABLE_BUTTON ? "Button" : "Radio button", (long)wParam, lParam ? "enabled" : "disabled");
        return 0;
    case TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE:
        say("Button %ld %s elevation\n", (long)wParam, lParam ? "requires" : "does not require");
        return 1;
    case TDM_UPDATE_ICON:
        say("Icon changed\n");
        say_icon(wParam ? "Footer" : "Main", (const WCHAR *)lParam, dialog->flags & (wParam ? TDF_USE_HICON_FOOTER : TDF_USE_HICON_MAIN));
        return 0;
    default:
        say("Message %u not handled\n", msg);
        return 0;
    }
}

/* Cursors: handles only; nothing is drawn. */
static void *currentCursor;

void *LoadCursor(void *hInstance, const WCHAR *lpCursorName)
{
    (void)hInstance;
    return (void *)lpCursorName;
}

void *SetCursor(void *hCursor)
{
    void *previous = currentCursor;
    currentCursor = hCursor;
    return previous;
}
