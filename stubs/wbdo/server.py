"""Stand-in for the WBDO site and the other outside pages the launcher reaches (see README).

HTTPS on 8443 for Chromium, which reaches the sites' hard-coded hosts through host mapping (the
flags in chromium-flags); plain HTTP on 8080 for what the launcher fetches itself (the Chrome-for-
Testing listing and driver, the IDP sheet) and for the runs' own look-ups (/_standin/...).
Users and passwords are those of the SQL Server stand-in's database."""
import csv, http.cookies, io, json, os, re, secrets, shutil, sqlite3, ssl, subprocess, sys, threading, urllib.parse, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DB = os.path.join(os.environ.get("SQLSERVER_STANDIN_DIR") or os.path.join(
    os.environ.get("XDG_DATA_HOME") or os.path.expanduser("~/.local/share"), "SqlServerStandIn"), "Precision_App_Config.db")
WBDO = "https://wbdo.dealerconnection.com/"
STS = "https://corp.sts.ford.com/adfs/oauth2/authorize?client_id=wbdo&redirect_uri=" + urllib.parse.quote(WBDO)
FSN = "https://www.wslb2b.ford.com/login.cgi"
EXPIRING_SOON = {"hilltop"}      # users shown the "password expires soon" page
MISSING_LINES = {"BRONCO 2DR"}  # wholesale lines the dropdown lacks
# desktop: the open-file dialog that the playback page's Import opens (its folder, None when closed),
# the file it last opened and the macros imported from it (see stubs/UIAutomation)
STATE = {"login_page": "sts", "tokens": {}, "sessions": {}, "approvals": [],
         "desktop": {"dialog": None, "file": "", "macros": []}}
LOCK = threading.Lock()


def page(name, **values):
    with open(os.path.join(HERE, "pages", name)) as f:
        text = f.read()
    return re.sub(r"\{\{(\w+)\}\}", lambda m: str(values.get(m.group(1), "")), text)


def query(sql, *args):
    with sqlite3.connect(DB) as db:
        return db.execute(sql, args).fetchall()


def check_login(user, password):
    return bool(query("SELECT 1 FROM Dealer WHERE UserName = ? AND Password = ?", user, password))


def sales_codes(user):
    return [r[0] for r in query("""SELECT c.DealerCode FROM vwActiveDealerCodes c JOIN Dealer d ON c.DealerID = d.DealerID
                                   WHERE d.UserName = ? ORDER BY c.DivisionCode DESC""", user)]


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.headers.get("Host"), fmt % args))

    def send(self, body, status=200, content_type="text/html", headers=()):
        data = body if isinstance(body, bytes) else body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for key, value in headers:
            self.send_header(key, value)
        self.end_headers()
        self.wfile.write(data)

    def redirect(self, url, headers=()):
        self.send(b"", 302, headers=[("Location", url), *headers])

    def form(self):
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length).decode()
        return {k: v[0] for k, v in urllib.parse.parse_qs(raw).items()} if "=" in raw else raw

    def session(self):
        cookie = http.cookies.SimpleCookie(self.headers.get("Cookie", ""))
        return STATE["sessions"].get(cookie["wbdo"].value) if "wbdo" in cookie else None

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def route(self, method):
        host = (self.headers.get("Host") or "").split(":")[0]
        url = urllib.parse.urlparse(self.path)
        params = {k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()}
        handler = {
            "corp.sts.ford.com": self.sts, "www.wslb2b.ford.com": self.fsn,
            "wbdo.dealerconnection.com": self.wbdo, "www.fmcdealer.dealerconnection.com": self.chat,
            "www.fmcdealervt3270.ford.com": self.terminal,
        }.get(host, self.local)
        handler(method, url.path, params)

    # --- federated login (corp.sts) and FSN login ---
    def sts(self, method, path, params):
        if method == "POST":
            return self.finish_login(self.form(), lambda error: self.send(page("sts.html", error=error, step="password")))
        if path == "/adfs/expiring":
            return self.send(page("expiring.html", token=params.get("token", "")))
        self.send(page("sts.html", step="choose"))

    def fsn(self, method, path, params):
        if method == "POST":
            return self.finish_login(self.form(), lambda error: self.send(page("fsn.html", error=error)))
        self.send(page("fsn.html"))

    def finish_login(self, form, show_error):
        user = form.get("user", "")
        if not check_login(user, form.get("password", "")):
            return show_error('<div class="clsloginerror">Invalid user ID or password.</div>')
        token = secrets.token_hex(8)
        STATE["tokens"][token] = user
        if user in EXPIRING_SOON:
            return self.redirect("https://corp.sts.ford.com/adfs/expiring?token=" + token)
        self.redirect(WBDO + "sso?token=" + token)

    # --- WBDO ---
    def wbdo(self, method, path, params):
        if path == "/sso":
            user = STATE["tokens"].pop(params.get("token", ""), None)
            if user is None:
                return self.redirect(STS)
            sid = secrets.token_hex(8)
            STATE["sessions"][sid] = {"user": user, "active": sales_codes(user)[0]}
            return self.redirect(WBDO, [("Set-Cookie", "wbdo=%s; Path=/" % sid)])
        if path == "/maintenance":  # no login page: where WBDO sends its visitors while it is down
            return self.send("<!doctype html><title>WBDO</title><p>WBDO is down for maintenance.</p>")
        session = self.session()
        if session is None:
            return self.redirect({"sts": STS, "fsn": FSN}.get(STATE["login_page"], WBDO + "maintenance"))
        if path == "/wholesale":
            lines = "".join("<li>%s</li>" % r[0] for r in query("SELECT DISTINCT WholesaleVehicleName FROM Vehicle_OTD ORDER BY 1")
                            if r[0] not in MISSING_LINES)
            return self.send(page("wholesale.html", lines=lines))
        if path == "/wholesale/approve":
            STATE["approvals"].append(json.loads(self.form()))
            return self.send("ok", content_type="text/plain")
        if path == "/salescode" and method == "POST":
            session["active"] = self.form()
            return self.send("ok", content_type="text/plain")
        codes = "".join('<div class="SCListCont" data-code="%s"><span>%s</span></div>' % (c, c) for c in sales_codes(session["user"]))
        division, country = query("SELECT DivisionCode, Country FROM vwActiveDealerCodes WHERE DealerCode = ?", session["active"])[0]
        lines = {}
        for name, line, brand in query("SELECT DISTINCT Name, ModelLineId, Brand FROM Vehicle WHERE ModelLineId NOT LIKE '%-OLD'"):
            lines.setdefault(brand, []).append({"id": line, "name": name})
        self.send(page("wbdo.html", active=session["active"], codes=codes, division=division, country=country, lines=json.dumps(lines)))

    # --- the 3270 terminal and its playback window ---
    def terminal(self, method, path, params):
        if path == "/w2h/import":
            desktop = STATE["desktop"]
            if method == "POST":
                desktop.update(dialog=os.path.expanduser("~"), file="", macros=[])
            return self.send(json.dumps({"open": desktop["dialog"] is not None, "file": desktop["file"], "macros": desktop["macros"]}),
                             content_type="application/json")
        self.send(page("playback.html" if path.endswith("playback.html") else "terminal.html"))

    # --- the support chat page ---
    def chat(self, method, path, params):
        self.send(page("chat.html"))

    # --- plain HTTP: the runs' own look-ups ---
    def local(self, method, path, params):
        if path == "/_standin/login-page":
            STATE["login_page"] = params.get("kind", "sts")
            return self.send("ok", content_type="text/plain")
        if path == "/chrome-for-testing/known-good-versions-with-downloads.json":
            return self.send(json.dumps(listing()), content_type="application/json")
        if path == "/chromedriver-linux64.zip":
            return self.send(driver_zip(), content_type="application/zip")
        if path.startswith("/v4/spreadsheets/"):
            with open(os.path.join(HERE, "idp-sheet.csv")) as f:
                return self.send(json.dumps({"majorDimension": "ROWS", "values": list(csv.reader(f))}), content_type="application/json")
        if path == "/_standin/approvals":
            return self.send(json.dumps(STATE["approvals"]), content_type="application/json")
        if path == "/_standin/desktop":
            if method == "POST":
                enter_in_dialog(self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode())
            return self.send(STATE["desktop"]["dialog"] or "", content_type="text/plain")
        if path == "/_standin/sessions":
            return self.send(json.dumps(list(STATE["sessions"].values())), content_type="application/json")
        self.send("not found", 404, "text/plain")


def enter_in_dialog(value):
    """A folder moves the open dialog there; a file in its folder is opened: its macros are imported
    and the dialog closes. With no dialog open the value goes nowhere."""
    desktop = STATE["desktop"]
    if desktop["dialog"] is None:
        return
    path = os.path.join(desktop["dialog"], value)
    if os.path.isdir(path):
        desktop["dialog"] = path
    elif os.path.isfile(path):
        with open(path) as f:
            names = [m["name"] for m in json.load(f)["macros"]]
        desktop.update(dialog=None, file=path, macros=names)


def installed_chromium():
    out = subprocess.run(["chromium", "--version"], capture_output=True, text=True).stdout
    return re.search(r"\d+\.\d+\.\d+\.\d+", out).group(0)


def listing():
    """The Chrome-for-Testing listing: an older build and the installed Chromium's version; only the
    latter's linux64 driver is served (Debian's chromedriver, zipped as the listing's zips are)."""
    def entry(version):
        return {"version": version, "revision": "1", "downloads": {"chromedriver": [
            {"platform": p, "url": "http://127.0.0.1:8080/%s/chromedriver-%s.zip" % (version, p) if p != "linux64" or version != current
             else "http://127.0.0.1:8080/chromedriver-linux64.zip"} for p in ("linux64", "mac-arm64", "mac-x64", "win32", "win64")]}}
    current = installed_chromium()
    return {"timestamp": "2026-12-01T00:00:00.000Z", "versions": [entry("120.0.6099.109"), entry(current)]}


def driver_zip():
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w") as z:
        z.write(shutil.which("chromedriver"), "chromedriver-linux64/chromedriver")
    return data.getvalue()


def serve(port, tls):
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    if tls:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(os.path.join(HERE, "cert.pem"), os.path.join(HERE, "key.pem"))
        server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == "__main__":
    if not os.path.exists(os.path.join(HERE, "cert.pem")):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-subj", "/CN=wbdo-stand-in",
                        "-keyout", os.path.join(HERE, "key.pem"), "-out", os.path.join(HERE, "cert.pem")], check=True, capture_output=True)
    threading.Thread(target=serve, args=(8443, True), daemon=True).start()
    print("WBDO stand-in on https://127.0.0.1:8443 and http://127.0.0.1:8080", flush=True)
    serve(8080, False)
