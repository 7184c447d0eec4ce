#!/usr/bin/env python3
"""Stand-in for the blog services XPost talks to (LiveJournal, Google's sign-in
with Blogger, Xanga, and any MetaWeblog server such as WordPress or Windows Live
Spaces), which can't be reached from here. It is reached as an HTTP proxy
(http_proxy=http://127.0.0.1:PORT), so the addresses in the program stay as they
are; HTTPS arrives as CONNECT and is answered in TLS with a certificate for the
host, signed by a certificate authority made at start.

    services.py ACCOUNTS.json DIR

Accounts, blogs and communities come from ACCOUNTS.json. DIR gets ca.pem (the
authority to trust), posts.txt (every accepted post, a line each: address, blog,
subject, body, tab-separated, with backslash, tab and newline escaped) and, once
it is ready, port. An address it holds no MetaWeblog server for gets no answer:
the connection is closed, as by a server that drops it."""
import hashlib, json, os, re, secrets, ssl, subprocess, sys, threading
import xmlrpc.client
from xml.etree import ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

accounts = json.load(open(sys.argv[1]))
folder = sys.argv[2]
lock = threading.Lock()
challenges = set()
tokens = {}
viewstates = set()
contexts = {}


def openssl(*args):
    subprocess.run(["openssl", *args], check=True, capture_output=True, cwd=folder)


def context_for(host):
    with lock:
        if host not in contexts:
            openssl("req", "-new", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=" + host,
                    "-keyout", host + ".key", "-out", host + ".csr")
            with open(os.path.join(folder, host + ".ext"), "w") as f:
                f.write("subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n" % host)
            openssl("x509", "-req", "-in", host + ".csr", "-CA", "ca.pem", "-CAkey", "ca.key",
                    "-CAcreateserial", "-days", "30", "-extfile", host + ".ext", "-out", host + ".pem")
            ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            ctx.load_cert_chain(os.path.join(folder, host + ".pem"), os.path.join(folder, host + ".key"))
            contexts[host] = ctx
        return contexts[host]


def keep(address, blog, subject, body):
    fields = [re.sub(r"[\\\t\n]", lambda m: {"\\": "\\\\", "\t": "\\t", "\n": "\\n"}[m.group()], str(x))
              for x in (address, blog, subject, body)]
    with lock, open(os.path.join(folder, "posts.txt"), "a") as f:
        f.write("\t".join(fields) + "\n")


def xmlrpc_reply(result):
    if not isinstance(result, xmlrpc.client.Fault):
        result = (result,)
    return xmlrpc.client.dumps(result, methodresponse=True).replace(">\n<", "><")


def livejournal(address, method, params):
    if method == "LJ.XMLRPC.getchallenge":
        challenge = "c0:" + secrets.token_hex(8)
        with lock:
            challenges.add(challenge)
        return {"auth_scheme": "c0", "challenge": challenge, "expire_time": 0, "server_time": 0}
    args = params[0] if params else {}
    user = next((u for u in accounts["livejournal"] if u["user"] == args.get("username")), None)
    challenge = args.get("auth_challenge")
    with lock:
        fresh = challenge in challenges
        challenges.discard(challenge)
    if not fresh or user is None or args.get("auth_response") != hashlib.md5(
            (challenge + hashlib.md5(user["password"].encode()).hexdigest()).encode()).hexdigest():
        return xmlrpc.client.Fault(101, "Invalid password")
    if method == "LJ.XMLRPC.login":
        return {"userid": accounts["livejournal"].index(user) + 1, "fullname": user["user"],
                "usejournals": user["communities"]}
    if method == "LJ.XMLRPC.postevent":
        journal = args.get("usejournal", user["user"])
        if journal != user["user"] and journal not in user["communities"]:
            return xmlrpc.client.Fault(300, "Don't have access to requested journal")
        keep(address, journal, args.get("subject", ""), args["event"])
        return {"itemid": 1, "anum": 1}
    return xmlrpc.client.Fault(-32601, "Unknown method")


def metaweblog(address, method, params):
    server = accounts["metaweblog"].get(address, [])
    user = next((u for u in server if u["user"] == params[1] and u["password"] == params[2]), None)
    if user is None:
        return xmlrpc.client.Fault(403, "Bad login/pass combination.")
    if method == "blogger.getUsersBlogs":
        return [{"blogid": b["id"], "blogName": b["name"], "url": address} for b in user["blogs"]]
    if method == "metaWeblog.newPost":
        if params[0] not in [b["id"] for b in user["blogs"]]:
            return xmlrpc.client.Fault(404, "No such blog")
        keep(address, params[0], params[3].get("title", ""), params[3].get("description", ""))
        return "1"
    return xmlrpc.client.Fault(-32601, "Unknown method")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel = None

    def log_message(self, *args):
        pass

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        ctx = context_for(host)
        self.send_response(200, "Connection established")
        self.end_headers()
        self.connection = ctx.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.tunnel = host

    def answer(self, code, body, headers=()):
        data = body.encode()
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        self.wfile.flush()

    def do_GET(self):
        self.route("")

    def do_POST(self):
        self.route(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8-sig"))

    def route(self, body):
        address = "https://" + self.tunnel + self.path if self.tunnel else self.path
        url = urlsplit(address)
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        if url.netloc == "www.google.com" and url.path == "/accounts/ClientLogin":
            return self.clientlogin(form)
        if url.netloc == "www.blogger.com":
            return self.blogger(address, url, body)
        if url.netloc in ("www.xanga.com", "dash.xanga.com"):
            return self.xanga(address, url, form)
        if address != "http://www.livejournal.com/interface/xmlrpc" and address not in accounts["metaweblog"]:
            self.close_connection = True
            return
        params, method = xmlrpc.client.loads(body)
        handler = livejournal if address == "http://www.livejournal.com/interface/xmlrpc" else metaweblog
        self.answer(200, xmlrpc_reply(handler(address, method, params)), [("Content-Type", "text/xml")])

    def clientlogin(self, form):
        user = next((u for u in accounts["google"] if u["email"] == form.get("Email")
                     and u["password"] == form.get("Passwd")), None)
        if user is None or form.get("service") != "blogger":
            return self.answer(403, "Error=BadAuthentication\n")
        token = secrets.token_hex(16)
        with lock:
            tokens[token] = user
        self.answer(200, "SID=%s\nLSID=%s\nAuth=%s\n" % (secrets.token_hex(8), secrets.token_hex(8), token))

    def blogger(self, address, url, body):
        user = tokens.get(self.headers.get("Authorization", "").replace("GoogleLogin auth=", ""))
        if user is None:
            return self.answer(401, "Token invalid")
        if self.command == "GET" and url.path == "/feeds/default/blogs":
            entries = "".join("<entry><id>%s</id><title type='text'>%s</title>"
                              "<link rel='edit' href='http://www.blogger.com/feeds/default/blogs/%s'/></entry>"
                              % (b["id"], b["title"], b["id"]) for b in user["blogs"])
            return self.answer(200, "<?xml version='1.0' encoding='UTF-8'?>"
                               "<feed xmlns='http://www.w3.org/2005/Atom'><title>Blogs</title>"
                               "<author><name>%s</name></author>%s</feed>" % (user["name"], entries),
                               [("Content-Type", "application/atom+xml")])
        blog = re.fullmatch(r"/feeds/(\w+)/posts/default", url.path)
        if self.command != "POST" or blog is None or blog.group(1) not in [b["id"] for b in user["blogs"]]:
            return self.answer(404, "Not found")
        try:
            entry = ElementTree.fromstring(body)
        except ElementTree.ParseError:
            return self.answer(400, "Invalid XML")
        atom = "{http://www.w3.org/2005/Atom}"
        keep(address, blog.group(1), entry.findtext(atom + "title", ""), entry.findtext(atom + "content", ""))
        self.answer(201, body, [("Content-Type", "application/atom+xml")])

    def xanga(self, address, url, form):
        page = "<html><body><form method='post'>\n" \
               "<input type='hidden' name=\"__VIEWSTATE\" value=\"%s\" />\n</form></body></html>"
        cookie = re.search(r"(?:^|;\s*)u=(\d+)", self.headers.get("Cookie", ""))
        user = next((u for u in accounts["xanga"] if cookie and u["id"] == int(cookie.group(1))), None)
        if url.netloc == "dash.xanga.com":
            return self.answer(200, "<html><body>Welcome back</body></html>")
        if self.command == "GET" and url.path in ("/signin.aspx", "/private/xtools/xtoolsclassic.aspx"):
            if url.path != "/signin.aspx" and user is None:
                return self.answer(403, "Sign in first")
            state = secrets.token_hex(8)
            with lock:
                viewstates.add(state)
            return self.answer(200, page % state)
        with lock:
            fresh = form.get("__VIEWSTATE") in viewstates
            viewstates.discard(form.get("__VIEWSTATE"))
        if url.path == "/signin.aspx" and fresh:
            match = next((u for u in accounts["xanga"] if u["user"] == form.get("txtSigninUsername")
                          and u["password"] == form.get("txtSigninPassword")), None)
            if match is None:
                return self.answer(200, "<html><body>Wrong username or password</body></html>")
            return self.answer(302, "", [("Location", "http://dash.xanga.com/"),
                                         ("Set-Cookie", "u=%d; path=/" % match["id"])])
        if url.path == "/private/xtools/xtoolsclassic.aspx" and fresh and user is not None \
                and form.get("txtUserId") == str(user["id"]):
            keep(address, user["user"], "", form.get("txtPlainText", ""))
            return self.answer(200, "<html><body>Posted</body></html>")
        self.answer(403, "Refused")


openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-subj", "/CN=XPost stand-in authority",
        "-keyout", "ca.key", "-out", "ca.pem")
server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
with open(os.path.join(folder, "port.tmp"), "w") as f:
    f.write(str(server.server_address[1]))
os.rename(os.path.join(folder, "port.tmp"), os.path.join(folder, "port"))
server.serve_forever()
