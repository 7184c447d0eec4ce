# XPost on Debian's Mono and Gtk# 2: `make` builds bin/xpost.exe, `make run`
# starts it, `make test` runs the tests against the services' stand-ins.
SOURCES = $(shell find src stubs -name '*.cs' ! -path 'src/XPost/*')
TESTS = $(wildcard tests/*.cs)
ART = $(filter-out art/xposticon32.ico, $(wildcard art/*))

all: bin/xpost.exe

bin/xpost.exe: $(SOURCES) $(ART) art/xposticon32.ico
	mkdir -p bin
	cp $(ART) bin/
	mcs -debug -out:$@ -pkg:gtk-sharp-2.0 -r:System.Web -resource:art/xposticon32.ico,xposticon32.ico $(SOURCES)

bin/tests.dll: bin/xpost.exe $(TESTS)
	mcs -debug -target:library -out:$@ -pkg:gtk-sharp-2.0 -pkg:nunit -r:System.Web -r:bin/xpost.exe $(TESTS)

run: bin/xpost.exe
	cd bin && mono xpost.exe

test: bin/tests.dll
	cd bin && ../stubs/with-services xvfb-run -a nunit-console -nologo -nothread -noresult tests.dll

clean:
	rm -rf bin

.PHONY: all run test clean
